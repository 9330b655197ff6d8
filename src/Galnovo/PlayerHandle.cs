// Stands in for a platform's account service, which is not to be had here: a local player with
// no account signed in.
using System;

namespace Galnovo
{
    public class PlayerHandle : BasePlayerHandle
    {
        private bool m_enabled = false;

        public PlayerHandle(PlayerId a_ident, string a_nickname) : base(a_ident)
        {
            m_nickName = a_nickname;
        }

        /// <summary>
        /// No online account, so no online id.
        /// </summary>
        public override string GetOnlineId()
        {
            return "";
        }

        public override void SetEnabled(bool value, object owner)
        {
            m_enabled = value;
        }

        public override void Init()
        {
        }

        /// <summary>
        /// No account is signed in, so any privilege asked is refused with UserNotLoggedIn.
        /// </summary>
        public override void CheckUserPrivileges(Action<UserAccountErrorType> userPrivilegeCallback, UserPrivileges PrivilegesTocheck)
        {
            userPrivilegeCallback(PrivilegesTocheck == UserPrivileges.None ? UserAccountErrorType.None : UserAccountErrorType.UserNotLoggedIn);
        }

        protected override void Update(float deltaTime)
        {
        }
    }
}
