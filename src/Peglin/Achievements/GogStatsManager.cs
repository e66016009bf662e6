/*
 * Connects to the GOG Galaxy SDK as the achievement unlocker: it initializes the SDK, signs the
 * user in, copies their unlocked achievements into the shared table and sets achievements on the
 * backend. Setup lazily runs FullInit, which claims a static singleton and then runs Init, sign-in
 * and listener creation in that order. Update pumps SDK callbacks each frame and requests stats
 * once the user is logged on. The signed-in user's Galaxy ID is static; the auth listener writes
 * it and the stats request reads it.
 */
using Galaxy.Api;
using System.Collections.Generic;
using UnityEngine;

namespace Peglin.Achievements
{ 
    public class GogStatsManager : MonoBehaviour, IAchievementUnlocker
    {
        public static readonly string clientID = "YOUR_GOG_CLIENT_ID";
        public static readonly string clientSecret = "YOUR_GOG_CLIENT_SECRET";

        /// <summary>
        /// Static so the nested auth listener can store it; it stays unset until OnAuthSuccess
        /// runs.
        /// </summary>
        private static GalaxyID myGalaxyID;
        public GalaxyID MyGalaxyID => myGalaxyID;

        private static GogStatsManager singleton = null;
        public static GogStatsManager Instance
        {
            get
            {
                // This path returns a new component without storing it; singleton is assigned only
                // in FullInit.
                if (singleton == null)
                    return new GameObject("GogGalaxyManager").AddComponent<GogStatsManager>();
                return singleton;
            }
        }

        public static bool IsInitialized()
        {
            // True only once a singleton exists and its SDK Init call succeeded.
            return singleton != null && singleton.isInitialized;
        }

        private AuthenticationListener authListener;
        private AchievementsListener achListener;

        private bool statsRetrieved;
        private bool _isLoggedOn;
        private bool isInitialized;

        void Update()
        {
            // ProcessData is not called until Init has succeeded.
            if (!IsInitialized())
            {
                return;
            }

            // Asks for stats each frame while none have been requested; statsRetrieved stops this
            // after the first request goes out.
            if (IsLoggedOn() && !statsRetrieved)
            {
                SetupAchievementData();
            }
            // Dispatches pending SDK callbacks, which is when the auth and achievement listeners
            // run.
            GalaxyInstance.ProcessData();
        }

        private void FullInit()
        {
            // A second instance removes its whole GameObject and stops, leaving the first as the
            // singleton.
            if (singleton != null)
            {
                Destroy(gameObject);
                return;
            }
            else
            {
                singleton = this;
            }

            DontDestroyOnLoad(gameObject);

            // Sign-in needs the SDK initialized first, and the auth listener is created before the
            // next ProcessData delivers the sign-in result.
            Init();
            SignInGalaxy();
            ListenersInit();
        }

        private void Init()
        {
            try
            {
                // A failure is logged and isInitialized stays false, which keeps Update from
                // pumping the SDK.
                GalaxyInstance.Init(new InitParams(clientID, clientSecret));
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogError("Failed to initialize GOG Galaxy: Error = " + e, this);
                return;
            }

            Debug.Log("Galaxy SDK was initialized", this);
            isInitialized = true;
        }

        private void SignInGalaxy()
        {
            try
            {
                // Sign-in completes asynchronously; its outcome reaches AuthenticationListener
                // during a later ProcessData.
                GalaxyInstance.User().SignInGalaxy();
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogWarning("SignInGalaxy failed: " + e.Message);
            }
        }

        private void ListenersInit()
        {
            // Creates the auth listener only if the field is still null.
            Listener.Create(ref authListener);            
        }

        private void ListenersDispose()
        {
            // Releases the auth listener and clears the field.
            Listener.Dispose(ref authListener);            
        }

        private void OnDisable()
        {
            ListenersDispose();
        }

        private void OnDestroy()
        {
            // Only the registered singleton clears the static slot and shuts the SDK down; a
            // duplicate destroyed in FullInit returns here.
            if (singleton != this)
            {
                return;
            }

            singleton = null;

            // Shutdown is skipped when Init never succeeded.
            if (!isInitialized)
            {
                return;
            }
            GalaxyInstance.Shutdown(true);
        }


        /// <summary>
        /// An SDK error counts as not logged on, silent suppresses its warning, and the result is
        /// also kept in _isLoggedOn.
        /// </summary>
        private bool IsLoggedOn(bool silent = false)
        {
            bool logged = false;
            try
            {
                logged = GalaxyInstance.User().IsLoggedOn();
            }
            catch (GalaxyInstance.Error e)
            {
                if (!silent)
                {
                    Debug.LogWarning("Could not check user logged on status for reason " + e);
                }
            }

            _isLoggedOn = logged;

            return logged;
        }

        public void SetupAchievementData()
        {
            if (!isInitialized)
            {
                FullInit();
            }

            // Without a logged-on user nothing is requested and statsRetrieved stays false, so
            // Update calls this again on later frames.
            if (!IsLoggedOn())
            {
                return;
            }

            // A new listener is made per request. statsRetrieved is set when the request is sent,
            // not when it succeeds, so Update does not repeat it.
            achListener = new AchievementsListener();
            GalaxyInstance.Stats().RequestUserStatsAndAchievements(myGalaxyID, achListener);
            statsRetrieved = true;
        }

        public void UnlockAchievement(Achievement a)
        {            
            // The local flag is set before any platform call, so the manager treats the
            // achievement as unlocked even when the user is offline or the SDK call throws.
            a.Unlocked = true;

            if (!IsLoggedOn())
            {
                return;
            }

            try
            {
                // The enum name is the backend key, and the store call sends the change to the
                // backend.
                GalaxyInstance.Stats().SetAchievement(a.Id.ToString());
                GalaxyInstance.Stats().StoreStatsAndAchievements();
            }
            catch (GalaxyInstance.Error e)
            {
                Debug.LogWarning("Achievement " + a.Id.ToString() + " could not be unlocked for reason " + e);
            }
        }

        /// <summary>
        /// Tracks sign-in state changes of the user.
        /// </summary>
        public class AuthenticationListener : GlobalAuthListener
        {
            /// <summary>
            /// Called when the user signs in. Stores the user's Galaxy ID.
            /// </summary>
            public override void OnAuthSuccess()
            {
                myGalaxyID = GalaxyInstance.User().GetGalaxyID();
                Debug.Log("Successfully signed in as user " + myGalaxyID);
            }

            /// <summary>
            /// Called when the sign in fails.
            /// </summary>
            /// <param name="failureReason">The reason of failure.</param>
            public override void OnAuthFailure(IAuthListener.FailureReason failureReason)
            {
                Debug.LogWarning("Failed to sign in to GOG with reason " + failureReason);
            }

            /// <summary>
            /// Called when the user is logged out, either on connection loss or other problem.
            /// </summary>
            public override void OnAuthLost()
            {
                Debug.LogWarning("Auth with GOG lost!");
            }
        }

        /// <summary>
        /// Reads the unlocked state of the achievements from the backend.
        /// </summary>
        public class AchievementsListener : IUserStatsAndAchievementsRetrieveListener
        {
            /// <summary>
            /// Called once the user has their achievements loaded. Copies the unlocked
            /// state of each achievement into the local achievement data.
            /// </summary>
            /// <param name="userID">The ID of the logged in user.</param>
            public override void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID)
            {
                Debug.Log(string.Format("Retrieved achievements for user {0}", userID));

                foreach(KeyValuePair<AchievementData.AchievementId, Achievement> entry in AchievementData.Achievements) {

                   // Receives the unlock time from the SDK, which is not used.
                   uint ignored = 0;
                   try
                   {
                       // Writes the backend's unlocked state straight into each Achievement's
                       // Unlocked field; an error for one key is logged and the loop moves on to
                       // the next.
                       GalaxyInstance.Stats().GetAchievement(entry.Value.Id.ToString(), ref entry.Value.Unlocked, ref ignored);
                   }
                   catch (System.Exception e)
                   {
                        Debug.Log("Exception when trying to find achievement on backend: " + e.Message);
                   }
                }
            }

            /// <summary>
            /// Error function for retrieving achievements data. Logs the failure.
            /// </summary>
            /// <param name="userID">The user we tried to get achievements for.</param>
            /// <param name="failureReason">Reason we could not retrieve achievements.</param>
            public override void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason)
            {
                Debug.LogError(string.Format("Failed to retrieve achievements fur user {0} with reason {1}", userID, failureReason));
            }
        }
    }

    // Contains many useful functions for listeners.
    public static class Listener
    {
        /// <summary>
        /// Creates a listener only when the slot is empty, so repeated calls keep the existing one.
        /// </summary>
        public static void Create<T>(ref T listener) where T : new()
        {
            if (listener == null)
            {
                listener = new T();
            }
        }

        /// <summary>
        /// Disposes a non-null listener, and in every case resets the slot to default.
        /// </summary>
        public static void Dispose<T>(ref T listener) where T : System.IDisposable
        {
            if (listener != null)
            {
                listener.Dispose();
            }
            listener = default(T);
        }
    }
}
