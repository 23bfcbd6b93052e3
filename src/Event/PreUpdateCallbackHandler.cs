using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    /// <summary>
    /// Singleton listener that runs entity callbacks before NHibernate updates the entity.
    /// </summary>
    internal class PreUpdateCallbackHandler : CallbackHandler, IPreUpdateEventListener {

	private static PreUpdateCallbackHandler INSTANCE = null;

	private PreUpdateCallbackHandler() {
	}

	public static PreUpdateCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PreUpdateCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PreUpdateCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public bool OnPreUpdate(PreUpdateEvent preUpdateEvent) {
	    invokeCallback(preUpdateEvent.Entity);
	    // Returning false lets the operation proceed; true would veto it.
	    return false;
	}

	public System.Threading.Tasks.Task<bool> OnPreUpdateAsync(PreUpdateEvent preUpdateEvent, System.Threading.CancellationToken cancellationToken) {
	    return System.Threading.Tasks.Task.FromResult(OnPreUpdate(preUpdateEvent));
	}
    }
}
