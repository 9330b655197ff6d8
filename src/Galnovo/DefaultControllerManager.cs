// Stands in for a console platform's controller applet, which is not to be had here: no controller
// service to start and no prompt to show.
using System;

namespace Galnovo
{
    public class DefaultControllerManager : ControllerManager
    {
        private ControllerArg m_lastPrompt = null;

        /// <summary>
        /// The last prompt asked for, as no prompt can be shown here.
        /// </summary>
        public ControllerArg LastPrompt
        {
            get
            {
                return m_lastPrompt;
            }
        }

        public override void Initialize(Action<bool> initCallback)
        {
            initCallback(true);
        }

        /// <summary>
        /// Ends at once: the user did not cancel it.
        /// </summary>
        public override void ShowControllerPrompt(ControllerArg arg)
        {
            m_lastPrompt = arg;
            CancelledByUser = false;
        }

        public override void OnControllerDisconnected(object obj)
        {
            ShowControllerPrompt(new ControllerArg(enableSingleMode: m_enableSingleModeForSwitchApplet, lockUnityThreads: m_lockUnityThreadsForSwitchApplet));
        }
    }
}
