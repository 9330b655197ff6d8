/*
 * Abstract singleton base for a controller layer: subclasses supply initialization, the controller
 * prompt and disconnect handling, while the base stores the flags those subclasses read.
 * LockUnityThreadsForSwitchApplet and EnableSingleModeForSwitchApplet can be set one at a time
 * through their properties or together through SetSwitchArgs. CancelledByUser and
 * NpadStyleSupportedForSwitchApplet are plain stored flags.
 */
using System;
namespace Galnovo
{
    public abstract class ControllerManager : Singleton<ControllerManager>
    {
        public class ControllerArg
        {
            /// <summary>
            /// Every member except None is a distinct single bit (1, 2, 4, 8, 16, 32).
            /// </summary>
            public enum JoyconStyle
            {
                None = 0,
                FullKey = 1,
                Handheld = 2,
                JoyDual = 4,
                JoyLeft = 8,
                JoyRight = 0x10,
                Invalid = 0x20
            }

            private bool m_lockUnityThreads;

            public bool LockUnityThreads
            {
                get
                {
                    return m_lockUnityThreads;
                }
                set
                {
                    m_lockUnityThreads = value;
                }
            }

            /// <summary>
            /// lockUnityThreads defaults to true and is read back through LockUnityThreads.
            /// </summary>
            public ControllerArg(bool enableExplainText = false, bool enableIdentificationColor = false, bool enableLeftJustify = true, bool enablePermitJoyDual = true, bool enableSingleMode = false, bool enableTakeOverConnection = true, byte[,] identificationColors = null, byte playerCountMax = 4, byte playerCountMin = 1, JoyconStyle npadStyle = JoyconStyle.JoyDual, bool lockUnityThreads = true, Tuple<string, int>[] explainText = null)
            {
                m_lockUnityThreads = lockUnityThreads;
            }

            /// <summary>
            /// Has no defaults, so every argument must be given. lockUnityThreads is read back
            /// through LockUnityThreads.
            /// </summary>
            public ControllerArg(byte playerCountMax, byte playerCountMin, JoyconStyle npadStyle, bool lockUnityThreads)
            {
                m_lockUnityThreads = lockUnityThreads;
            }
        }

        protected bool m_enableSingleModeForSwitchApplet;

        private bool m_cancelledByUser;

        /// <summary>
        /// Starts true and EnableSingleModeForSwitchApplet starts false, matching the defaults of
        /// SetSwitchArgs.
        /// </summary>
        protected bool m_lockUnityThreadsForSwitchApplet = true;

        /// <summary>
        /// Starts true until a subclass or caller sets it otherwise.
        /// </summary>
        private bool m_npadStyleSupportedForSwitchApplet = true;

        public bool CancelledByUser
        {
            get
            {
                return m_cancelledByUser;
            }
            set
            {
                m_cancelledByUser = value;
            }
        }

        public bool NpadStyleSupportedForSwitchApplet
        {
            get
            {
                return m_npadStyleSupportedForSwitchApplet;
            }
            set
            {
                m_npadStyleSupportedForSwitchApplet = value;
            }
        }

        public bool LockUnityThreadsForSwitchApplet
        {
            get
            {
                return m_lockUnityThreadsForSwitchApplet;
            }
            set
            {
                m_lockUnityThreadsForSwitchApplet = value;
            }
        }

        public bool EnableSingleModeForSwitchApplet
        {
            get
            {
                return m_enableSingleModeForSwitchApplet;
            }
            set
            {
                m_enableSingleModeForSwitchApplet = value;
            }
        }

        public abstract void Initialize(Action<bool> initCallback);

        public abstract void ShowControllerPrompt(ControllerArg arg);

        public abstract void OnControllerDisconnected(object obj);

        /// <summary>
        /// Sets both applet flags in one call, and called with no arguments it restores their
        /// initial values. CancelledByUser and NpadStyleSupportedForSwitchApplet are left
        /// unchanged.
        /// </summary>
        public void SetSwitchArgs(bool lockUnityThreads = true, bool enableSingleMode = false)
        {
            m_lockUnityThreadsForSwitchApplet = lockUnityThreads;
            m_enableSingleModeForSwitchApplet = enableSingleMode;
        }
    }
}
