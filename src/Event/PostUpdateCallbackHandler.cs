/*
 * A process-wide singleton listener for NHibernate's post-update event. It passes each updated
 * entity to the inherited invokeCallback. The async variant makes the same call synchronously and
 * returns an already completed task.
 */
using NPersistence.NHibernate.Event;
using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    internal class PostUpdateCallbackHandler : CallbackHandler, IPostUpdateEventListener {

	private static PostUpdateCallbackHandler INSTANCE = null;

	private PostUpdateCallbackHandler() {
	}
	    
	public static PostUpdateCallbackHandler getInstance() {
	    // The null check runs both outside and inside the lock, so only calls made before the
	    // instance exists contend for the lock.
	    if (INSTANCE == null) {
		lock(typeof(PostUpdateCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PostUpdateCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public void OnPostUpdate(PostUpdateEvent postUpdateEvent) {
	    invokeCallback(postUpdateEvent.Entity);
	}

	public System.Threading.Tasks.Task OnPostUpdateAsync(PostUpdateEvent postUpdateEvent, System.Threading.CancellationToken cancellationToken) {
	    OnPostUpdate(postUpdateEvent);
	    return System.Threading.Tasks.Task.CompletedTask;
	}
    }
}
