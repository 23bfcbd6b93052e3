/*
 * Hands each entity NHibernate has just loaded to the inherited invokeCallback, through one lazily
 * created shared instance.
 */
using NHibernate.Event;

namespace NPersistence.NHibernate.Event {
    /// <summary>
    /// Singleton listener that runs entity callbacks after NHibernate loads the entity.
    /// </summary>
    internal class PostLoadCallbackHandler : CallbackHandler, IPostLoadEventListener {

	private static PostLoadCallbackHandler INSTANCE = null;

	private PostLoadCallbackHandler() {
	}

	public static PostLoadCallbackHandler getInstance() {
	    if (INSTANCE == null) {
		lock(typeof(PostLoadCallbackHandler)) {
		    // Checked again under the lock so two threads that both saw null don't each create an
		    // instance.
		    if (INSTANCE == null) {
			INSTANCE = new PostLoadCallbackHandler();
		    }
		}
	    }
	    return INSTANCE;
	}

	public void OnPostLoad(PostLoadEvent postLoadEvent) {
	    invokeCallback(postLoadEvent.Entity);
	}
    }
}
