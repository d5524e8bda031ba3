using System;
using System.Runtime.InteropServices;

class SendKeys
{
    // Static Variables
    public static global::Android.App.Instrumentation m_pInstrumentation;
    public static global::Java.Lang.Runtime m_pRuntime;

    /// <summary>
    /// Returns at once; each call sends its key on a new thread. Calls made in quick succession run
    /// on separate threads, so keys may reach the device out of order.
    /// </summary>
    public static void SendWait(string sKey)
    {
        System.Threading.Thread pThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(SendWaitMainLoop));
        pThread.Start(sKey);
    }

    /// <summary>
    /// Maps one key string to either an Android key code or text for the shell input command.
    /// Accepted: {BACKSPACE}, {ENTER}, digits, uppercase A to Z, and the listed symbols. Anything
    /// else, including lowercase letters, longer text and null, is logged and dropped.
    /// </summary>
    public static void SendWaitMainLoop(object pKey)
    {
        // Any argument that is not a string becomes null here and falls through to the unknown-key
        // branch.
        string sKey = pKey as string;
        Enum pAndroidKeyCode = null;
        bool bDispatchKey = false;

        if (sKey == "{BACKSPACE}")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Del;
        }
        else if (sKey == "{ENTER}")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Enter;
        }
        else if (sKey == ".")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Period;
        }
        else if (sKey == ",")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Comma;
        }
        else if (sKey == "-")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Minus;
        }
        else if (sKey == " ")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Space;
        }
        else if (sKey == "!")
        {
            bDispatchKey = true;
        }
        else if (sKey == "\"")
        {
            bDispatchKey = true;
        }
        else if (sKey == "#")
        {
            bDispatchKey = true;
        }
        else if (sKey == "$")
        {
            bDispatchKey = true;
        }
        else if (sKey == "{%}")
        {
            sKey = "%";
            bDispatchKey = true;
        }
        else if (sKey == "&")
        {
            bDispatchKey = true;
        }
        else if (sKey == "/")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Slash;
        }
        else if (sKey == "{(}")
        {
            sKey = "(";
            bDispatchKey = true;
        }
        else if (sKey == "{)}")
        {
            sKey = ")";
            bDispatchKey = true;
        }
        else if (sKey == "=")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Equals;
        }
        else if (sKey == ";")
        {
            bDispatchKey = true;  
        }
        else if (sKey == ":")
        {
            bDispatchKey = true;
        }
        else if (sKey == "_")
        {
            bDispatchKey = true;
        }
        else if (sKey == "0")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num0;
        }
        else if (sKey == "1")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num1;
        }
        else if (sKey == "2")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num2;
        }
        else if (sKey == "3")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num3;
        }
        else if (sKey == "4")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num4;
        }
        else if (sKey == "5")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num5;
        }
        else if (sKey == "6")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num6;
        }
        else if (sKey == "7")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num7;
        }
        else if (sKey == "8")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num8;
        }
        else if (sKey == "9")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Num9;
        }
        else if (sKey == "A")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.A;
        }
        else if (sKey == "B")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.B;
        }
        else if (sKey == "C")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.C;
        }
        else if (sKey == "D")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.D;
        }
        else if (sKey == "E")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.E;
        }
        else if (sKey == "F")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.F;
        }
        else if (sKey == "G")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.G;
        }
        else if (sKey == "H")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.H;
        }
        else if (sKey == "I")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.I;
        }
        else if (sKey == "J")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.J;
        }
        else if (sKey == "K")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.K;
        }
        else if (sKey == "L")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.L;
        }
        else if (sKey == "M")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.M;
        }
        else if (sKey == "N")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.N;
        }
        else if (sKey == "O")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.O;
        }
        else if (sKey == "P")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.P;
        }
        else if (sKey == "Q")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Q;
        }
        else if (sKey == "R")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.R;
        }
        else if (sKey == "S")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.S;
        }
        else if (sKey == "T")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.T;
        }
        else if (sKey == "U")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.U;
        }
        else if (sKey == "V")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.V;
        }
        else if (sKey == "W")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.W;
        }
        else if (sKey == "Z")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Z;
        }
        else if (sKey == "X")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.X;
        }
        else if (sKey == "Y")
        {
            pAndroidKeyCode = global::Android.Views.Keycode.Y;
        }
        else
        {
            // bDispatchKey is always false when this branch is reached, so every unmatched string
            // ends here.
            if (!bDispatchKey)
            {
                CDebug.Debug("SendKeys::SendWaitMainLoop: Unknown unhandled key received. [" + sKey + "]");
                return;
            }
        }

        // Key-code path: a down and up pair is injected with SendKeyDownUpSync, which blocks until
        // the event is handled.
        if (!bDispatchKey)
        {
            try
            {
                // Created on first use and kept in a static field shared by all sending threads;
                // two first calls racing on separate threads may each create one, and the last
                // assignment is kept.
                if (m_pInstrumentation == null)
                    m_pInstrumentation = new global::Android.App.Instrumentation();
                // Every branch that reaches here with bDispatchKey false has set a key code, so
                // this test always passes.
                if (pAndroidKeyCode != null)
                    m_pInstrumentation.SendKeyDownUpSync((global::Android.Views.Keycode)pAndroidKeyCode);
            }
            catch (Exception pException)
            {
                // Failures are only logged; SendWait has already returned, so the caller is never
                // told the key was lost.
                CDebug.Debug("SendKeys: Got exception when using SendKeyDownUpSync. [" + pException.Message + "]");
            }
        }
        else
        {
            try
            {
                // GetRuntime returns the process-wide Runtime, so caching it only saves the
                // lookup.
                if (m_pRuntime == null)
                    m_pRuntime = global::Java.Lang.Runtime.GetRuntime();
                // Exec starts a separate process and returns without waiting for it, so the symbol
                // may arrive after keys sent later. The array form passes sKey as one argument.
                m_pRuntime.Exec(new string[] { "input", "text", sKey });
            }
            catch (Exception pException)
            {
                CDebug.Debug("SendKeys: Got exception when using Exec. [" + pException.Message + "]");
            }
        }
    }

    public static int KEYEVENTF_EXTENDEDKEY = 0x1;
    public static int KEYEVENTF_KEYDOWN = 0x0;
    public static int KEYEVENTF_KEYUP = 0x2;

    public static int KEYEVENTF_SILENT = 0x00000004;
    public static int VK_LBUTTON = 0x01;
    public static int VK_RBUTTON = 0x02;
    public static int VK_CANCEL = 0x03;
    public static int VK_MBUTTON = 0x04;
    public static int VK_BACK = 0x08;
    public static int VK_TAB = 0x09;
    public static int VK_CLEAR = 0x0C;
    public static int VK_RETURN = 0x0D;
    public static int VK_SHIFT = 0x10;
    public static int VK_CONTROL = 0x11;
    public static int VK_MENU = 0x12;
    public static int VK_PAUSE = 0x13;
    public static int VK_CAPITAL = 0x14;
    public static int VK_ESCAPE = 0x1B;
    public static int VK_SPACE = 0x20;
    public static int VK_PRIOR = 0x21;
    public static int VK_NEXT = 0x22;
    public static int VK_END = 0x23;
    public static int VK_HOME = 0x24;
    public static int VK_LEFT = 0x25;
    public static int VK_UP = 0x26;
    public static int VK_RIGHT = 0x27;
    public static int VK_DOWN = 0x28;
    public static int VK_SELECT = 0x29;
    public static int VK_PRINT = 0x2A;
    public static int VK_EXECUTE = 0x2B;
    public static int VK_SNAPSHOT = 0x2C;
    public static int VK_INSERT = 0x2D;
    public static int VK_DELETE = 0x2E;
    public static int VK_HELP = 0x2F;
    public static int VK_NUMPAD0 = 0x60;
    public static int VK_NUMPAD1 = 0x61;
    public static int VK_NUMPAD2 = 0x62;
    public static int VK_NUMPAD3 = 0x63;
    public static int VK_NUMPAD4 = 0x64;
    public static int VK_NUMPAD5 = 0x65;
    public static int VK_NUMPAD6 = 0x66;
    public static int VK_NUMPAD7 = 0x67;
    public static int VK_NUMPAD8 = 0x68;
    public static int VK_NUMPAD9 = 0x69;
    public static int VK_SEPARATOR = 0x6C;
    public static int VK_SUBTRACT = 0x6D;
    public static int VK_DECIMAL = 0x6E;
    public static int VK_DIVIDE = 0x6F;
    public static int VK_F1 = 0x70;
    public static int VK_F2 = 0x71;
    public static int VK_F3 = 0x72;
    public static int VK_F4 = 0x73;
    public static int VK_F5 = 0x74;
    public static int VK_F6 = 0x75;
    public static int VK_F7 = 0x76;
    public static int VK_F8 = 0x77;
    public static int VK_F9 = 0x78;
    public static int VK_F10 = 0x79;
    public static int VK_F11 = 0x7A;
    public static int VK_F12 = 0x7B;
    public static int VK_F13 = 0x7C;
    public static int VK_F14 = 0x7D;
    public static int VK_F15 = 0x7E;
    public static int VK_F16 = 0x7F;
    public static int VK_NUMLOCK = 0x90;
    public static int VK_SCROLL = 0x91;
    public static int VK_LSHIFT = 0xA0;
    public static int VK_RSHIFT = 0xA1;
    public static int VK_LCONTROL = 0xA2;
    public static int VK_RCONTROL = 0xA3;
    public static int VK_LMENU = 0xA4;
    public static int VK_RMENU = 0xA5;
    public static int VK_OEM_COMMA = 0xBC;

    public static int VK_PLAY = 0xFA;
    public static int VK_ZOOM = 0xFB;
};
