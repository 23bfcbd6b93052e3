/*
 * Runs the callbacks registered for entities after NHibernate deletes them; AnnotaionConfig
 * appends the one shared instance to the configuration's post-delete listeners. getInstance
 * creates it lazily under a lock on the type, and the async method does the same work
 * synchronously and returns a completed task.
 */
using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    /// <summary>
    /// Singleton listener that runs entity callbacks after NHibernate deletes the entity.
    /// </summary>
    internal class PostRemoveCallbackHandler : CallbackHandler, IPostDeleteEventListener {

	private static PostRemoveCallbackHandler INSTANCE = null;

	private PostRemoveCallbackHandler() {
	}

	public static PostRemoveCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PostRemoveCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PostRemoveCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public void OnPostDelete(PostDeleteEvent postDeleteEvent) {
	    invokeCallback(postDeleteEvent.Entity);
	}

	public System.Threading.Tasks.Task OnPostDeleteAsync(PostDeleteEvent postDeleteEvent, System.Threading.CancellationToken cancellationToken) {
	    OnPostDelete(postDeleteEvent);
	    return System.Threading.Tasks.Task.CompletedTask;
	}
    }
}
