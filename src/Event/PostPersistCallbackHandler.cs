/*
 * Runs the callbacks registered for entities after NHibernate inserts them; AnnotaionConfig
 * appends the one shared instance to the configuration's post-insert listeners. getInstance
 * creates it lazily under a lock on the type, and the async method does the same work
 * synchronously and returns a completed task.
 */
using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    /// <summary>
    /// Singleton listener that runs entity callbacks after NHibernate inserts the entity.
    /// </summary>
    internal class PostPersistCallbackHandler : CallbackHandler, IPostInsertEventListener {

	private static PostPersistCallbackHandler INSTANCE = null;

	private PostPersistCallbackHandler() {
	}

	public static PostPersistCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PostPersistCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PostPersistCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public void OnPostInsert(PostInsertEvent postInsertEvent) {
	    invokeCallback(postInsertEvent.Entity);
	}

	public System.Threading.Tasks.Task OnPostInsertAsync(PostInsertEvent postInsertEvent, System.Threading.CancellationToken cancellationToken) {
	    OnPostInsert(postInsertEvent);
	    return System.Threading.Tasks.Task.CompletedTask;
	}
    }
}
