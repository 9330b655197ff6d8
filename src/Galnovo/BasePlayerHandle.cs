/*
 * Base for per-player handles: each holds a PlayerId fixed at construction and a nickname, and
 * subclasses supply the online id, enabling, initialisation, privilege checks and the per-frame
 * update. Privilege checks report through a callback that takes an error type rather than a return
 * value. FriendProxy lets code outside the hierarchy run the protected Update.
 */
namespace Galnovo
{
    public abstract class BasePlayerHandle
    {
        /// <summary>
        /// Values are distinct powers of two, so several failures can be held together with bitwise
        /// OR; None (0) means no error.
        /// </summary>
        public enum UserAccountErrorType
        {
            None = 0,
            RequireSystemUpdate = 1,
            RequirePatch = 2,
            AccountTypeFailure = 4,
            AgeRestriction = 8,
            UserNotFound = 16,
            UserNotLoggedIn = 32,
            ChatRestriction = 64,
            UGCRestriction = 128,
            OnlinePlayRestricted = 256,
            GenericFailure = 512,
        }

        /// <summary>
        /// These are also distinct bits, so a caller can ask for several privileges in one
        /// CheckUserPrivileges call.
        /// </summary>
        public enum UserPrivileges
        {
            None = 0,
            CanUseOnlineFeature = 1,
            HasOnlineMembership = 2,
            ChatRestriction = 4,
            UGCRestriction = 8
        }

        public class PlayerId
        {
            /// <summary>
            /// Ids compare by Value only, so two instances holding the same number are equal. A null
            /// id equals only null.
            /// </summary>
            public static bool operator!= (PlayerId first, PlayerId second)
            {
                return !(first == second);
            }

            public static bool operator== (PlayerId first, PlayerId second)
            {
                // Both null gives true and exactly one null gives false; otherwise the Values
                // decide, so new PlayerId(5) == new PlayerId(5) is true.
                return ReferenceEquals(first, null) ? ReferenceEquals(second, null) : !ReferenceEquals(second, null) && first.Value == second.Value;
            }

            public override string ToString()
            {
                return string.Format("[PlayerId: Value={0}]", Value);
            }

            public override bool Equals(object obj)
            {
                // The exact type must match, so an instance of a derived type never equals a base
                // PlayerId, even with the same Value.
                if (obj == null || GetType() != obj.GetType())
                {
                    return false;
                }
                else
                {
                    return (this == (obj as PlayerId));
                }
            }

            public override int GetHashCode()
            {
                // The hash comes from Value alone, matching ==, so equal ids land in the same
                // dictionary bucket.
                return Value.GetHashCode();
            }

            public int Value { get; private set; }
            public PlayerId(int value = 0)
            {
                Value = value;
            }

        }
        
        public class FriendProxy
        {
            /// <summary>
            /// Being nested, this class may call the enclosing type's protected Update on the given
            /// player, which is how a player's frame update is driven from outside.
            /// </summary>
            public static void Update(PlayerHandle player, float deltaTime)
            {
                player.Update(deltaTime);
            }
        }

        public PlayerId Ident { get; private set; }
        public string Nickname { get { return m_nickName; } }// name of the player
        protected string m_nickName = "";

        public abstract string GetOnlineId();

        public abstract void SetEnabled(bool value, object owner);
        public abstract void Init();
        public abstract void CheckUserPrivileges(System.Action<BasePlayerHandle.UserAccountErrorType> userPrivilegeCallback, BasePlayerHandle.UserPrivileges PrivilegesTocheck);

        protected abstract void Update(float deltaTime);

        public BasePlayerHandle(PlayerId ident)
        {
            Ident = ident;
        }

    }
}
