using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    /// <summary>
    /// Singleton listener that runs entity callbacks before NHibernate inserts the entity.
    /// </summary>
    internal class PrePersistCallbackHandler : CallbackHandler, IPreInsertEventListener {

	private static PrePersistCallbackHandler INSTANCE = null;

	private PrePersistCallbackHandler() {
	}

	public static PrePersistCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PrePersistCallbackHandler)) {
		    if (INSTANCE == null) {
			INSTANCE = new PrePersistCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public bool OnPreInsert(PreInsertEvent preInsertEvent) {
	    invokeCallback(preInsertEvent.Entity);
	    // Returning false lets the operation proceed; true would veto it.
	    return false;
	}

	public System.Threading.Tasks.Task<bool> OnPreInsertAsync(PreInsertEvent preInsertEvent, System.Threading.CancellationToken cancellationToken) {
	    return System.Threading.Tasks.Task.FromResult(OnPreInsert(preInsertEvent));
	}
    }
}
