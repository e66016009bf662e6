// Stand-in for GOG's Galaxy SDK (Galaxy.Api): an offline platform with one local user, signed in as soon as it is
// asked, whose achievements and stats are kept in memory. As in the SDK, results reach the listeners from
// GalaxyInstance.ProcessData(), which the game calls every frame.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Galaxy.Api
{
    public class GalaxyID
    {
        private readonly ulong _id;

        public GalaxyID(ulong id)
        {
            _id = id;
        }

        public override bool Equals(object obj)
        {
            return obj is GalaxyID other && other._id == _id;
        }

        public override int GetHashCode()
        {
            return _id.GetHashCode();
        }

        public override string ToString()
        {
            return _id.ToString();
        }
    }

    public class InitParams
    {
        public InitParams(string clientID, string clientSecret)
        {
            this.clientID = clientID;
            this.clientSecret = clientSecret;
        }

        public string clientID { get; private set; }

        public string clientSecret { get; private set; }
    }

    public class GalaxyInstance
    {
        /// <summary>The SDK's error, thrown by its calls when it cannot serve them (here: before Init).</summary>
        public class Error : Exception
        {
            public Error(string message) : base(message)
            {
            }
        }

        /// <summary>The local offline user's id.</summary>
        public static readonly GalaxyID LocalUserID = new GalaxyID(46988078264117001UL);

        private static readonly List<Action> Pending = new List<Action>();
        internal static readonly List<GlobalAuthListener> AuthListeners = new List<GlobalAuthListener>();
        private static IUser _user;
        private static IStats _stats;

        static GalaxyInstance()
        {
            PlayerLoop.Resetting += Reset;
        }

        internal static bool Initialized { get; private set; }

        internal static void Post(Action callback)
        {
            Pending.Add(callback);
        }

        private static void Reset()
        {
            Initialized = false;
            Pending.Clear();
            _user = null;
            _stats = null;
            AuthListeners.Clear();
        }

        public static void Init(InitParams initParams)
        {
            if (initParams == null)
            {
                throw new Error("Init needs its parameters");
            }
            Initialized = true;
        }

        /// <summary>Delivers the results of the requests made since the last call to their listeners.</summary>
        public static void ProcessData()
        {
            if (!Initialized)
            {
                throw new Error("Galaxy is not initialized");
            }
            Action[] due = Pending.ToArray();
            Pending.Clear();
            foreach (Action callback in due)
            {
                callback();
            }
        }

        /// <summary>Stops the SDK; the user's achievements and stats stay, as on the backend.</summary>
        public static void Shutdown(bool unloadModule)
        {
            Initialized = false;
            Pending.Clear();
            if (_user != null)
            {
                _user.LoggedOn = false;
            }
        }

        public static IUser User()
        {
            if (!Initialized)
            {
                throw new Error("Galaxy is not initialized");
            }
            return _user ?? (_user = new IUser());
        }

        public static IStats Stats()
        {
            if (!Initialized)
            {
                throw new Error("Galaxy is not initialized");
            }
            return _stats ?? (_stats = new IStats());
        }
    }

    public class IUser
    {
        internal bool LoggedOn { get; set; }

        /// <summary>Signs the local user in; the registered auth listeners hear of it on the next ProcessData.</summary>
        public virtual void SignInGalaxy(bool requireOnline = false)
        {
            GalaxyInstance.Post(() =>
            {
                LoggedOn = true;
                foreach (GlobalAuthListener listener in GalaxyInstance.AuthListeners.ToArray())
                {
                    listener.OnAuthSuccess();
                }
            });
        }

        public virtual bool IsLoggedOn()
        {
            return LoggedOn;
        }

        public virtual GalaxyID GetGalaxyID()
        {
            return GalaxyInstance.LocalUserID;
        }
    }

    public class IStats
    {
        private readonly Dictionary<string, uint> _unlockTimes = new Dictionary<string, uint>();

        /// <summary>The listener hears of success on the next ProcessData, or of failure for an unknown or signed-out user.</summary>
        public virtual void RequestUserStatsAndAchievements(GalaxyID userID, IUserStatsAndAchievementsRetrieveListener listener = null)
        {
            GalaxyID user = userID ?? GalaxyInstance.LocalUserID;
            bool signedIn = GalaxyInstance.User().IsLoggedOn();
            GalaxyInstance.Post(() =>
            {
                if (listener == null)
                {
                    return;
                }
                if (signedIn && user.Equals(GalaxyInstance.LocalUserID))
                {
                    listener.OnUserStatsAndAchievementsRetrieveSuccess(user);
                }
                else
                {
                    listener.OnUserStatsAndAchievementsRetrieveFailure(user, IUserStatsAndAchievementsRetrieveListener.FailureReason.FAILURE_REASON_UNDEFINED);
                }
            });
        }

        public virtual void SetAchievement(string name)
        {
            if (!_unlockTimes.ContainsKey(name))
            {
                _unlockTimes[name] = (uint)DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
        }

        public virtual void GetAchievement(string name, ref bool unlocked, ref uint unlockTime)
        {
            unlocked = _unlockTimes.TryGetValue(name, out uint time);
            unlockTime = unlocked ? time : 0;
        }

        /// <summary>Nothing to send: the stats and achievements set are already the kept ones.</summary>
        public virtual void StoreStatsAndAchievements()
        {
        }
    }

    public abstract class IAuthListener
    {
        public enum FailureReason
        {
        }

        public abstract void OnAuthSuccess();

        public abstract void OnAuthFailure(FailureReason failureReason);

        public abstract void OnAuthLost();
    }

    /// <summary>An auth listener that registers itself for every sign-in when made, until disposed.</summary>
    public abstract class GlobalAuthListener : IAuthListener, IDisposable
    {
        protected GlobalAuthListener()
        {
            GalaxyInstance.AuthListeners.Add(this);
        }

        public virtual void Dispose()
        {
            GalaxyInstance.AuthListeners.Remove(this);
        }
    }

    public abstract class IUserStatsAndAchievementsRetrieveListener : IDisposable
    {
        public enum FailureReason
        {
            FAILURE_REASON_UNDEFINED
        }

        public abstract void OnUserStatsAndAchievementsRetrieveSuccess(GalaxyID userID);

        public abstract void OnUserStatsAndAchievementsRetrieveFailure(GalaxyID userID, FailureReason failureReason);

        public virtual void Dispose()
        {
        }
    }
}
