/*
 * A singleton NHibernate pre-delete listener that passes each entity about to be removed to the
 * inherited invokeCallback. OnPreDelete returns false, which does not veto, so the delete goes
 * ahead unless the callback throws. The async form wraps the same synchronous result in a
 * completed task.
 */
using NPersistence.NHibernate.Event;
using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    internal class PreRemoveCallbackHandler : CallbackHandler, IPreDeleteEventListener {

	private static PreRemoveCallbackHandler INSTANCE = null;
	    
	private PreRemoveCallbackHandler() {
	}
	    
	public static PreRemoveCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PreRemoveCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PreRemoveCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public bool OnPreDelete(PreDeleteEvent preDeleteEvent) {
	    invokeCallback(preDeleteEvent.Entity);
	    return false;
	}

	public System.Threading.Tasks.Task<bool> OnPreDeleteAsync(PreDeleteEvent preDeleteEvent, System.Threading.CancellationToken cancellationToken) {
	    return System.Threading.Tasks.Task.FromResult(OnPreDelete(preDeleteEvent));
	}
    }
}
