/*
 * Holds the entry points that the editor calls on this bridge. OnEvents and PluginProc fetch the
 * shared DllModule and pass the work to the plug-in's bound delegates. Every exception, including
 * a failed plug-in load, is caught and shown in an error box instead of leaving the export.
 * PluginProc copies name and version text into the editor's buffer and hands pre-translated key,
 * character and IME messages to PreTranslateMessage, answering 1 when a handler returns true.
 */
using System;
using System.IO;

using CrtImplementationDetails;
using Mery;

internal partial class Module1
{
    // The editor's plug-in protocol; the stand-in editor sends the same numbers.
    internal const uint EVENT_CREATE_FRAME = 0x4;
    internal const uint MP_GET_NAME = 0x902;
    internal const uint MP_GET_VERSION = 0x903;
    internal const uint MP_PRE_TRANSLATE_MSG = 0x904;
    internal const uint WM_KEYDOWN = 0x100;
    internal const uint WM_CHAR = 0x102;
    internal const uint WM_SYSKEYDOWN = 0x104;
    internal const uint WM_IME_COMPOSITION = 0x10F;
    internal const uint GCS_RESULTSTR = 0x800;
    internal const uint MB_ICONERROR = 0x10;

    /// <summary>
    /// The finally destroys the temporary even when initialization throws. An exception escaping
    /// here would make every later use of Module1 fail with TypeInitializationException.
    /// </summary>
    static unsafe Module1()
    {
        LanguageSupport languageSupport;
        ConstructLanguageSupport(&languageSupport);
        try
        {
            InitializeLanguageSupport(&languageSupport);
        }
        finally
        {
            DestructLanguageSupport(&languageSupport);
        }
    }

    internal static unsafe void ShowError(HWND__* hWnd, Exception exception, string caption)
    {
        // fixed pins both strings and gives pointers to their first characters. .NET keeps a null
        // after string data, so MessageBoxW can read them as C strings.
        fixed (char* text = exception.Message, title = caption)
        {
            MessageBoxW(hWnd, text, title, MB_ICONERROR);
        }
    }

    internal static unsafe void ErrorMessage(HWND__* hWnd, Exception exception)
    {
        ShowError(hWnd, exception, Path.GetFileNameWithoutExtension(typeof(Module1).Assembly.Location));
    }

    internal static unsafe void OnEvents(
        HWND__* hWnd,
        uint nEvent,
        int lParam
    )
    {
        // Module stays null when fetching the module throws, and the catch then falls back to the
        // caption taken from the bridge's own file name.
        DllModule Module = null;
        try
        {
            Module = DllWrapper.module;
            // Status-bar messages are passed on only once the editor's frame exists.
            if (0 != (nEvent & EVENT_CREATE_FRAME))
            {
                Module.m_InitFrame = true;
            }
        }
        catch (System.Exception Ex)
        {
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Ex);
                return;
            }
            ErrorMessage(hWnd, Ex);
        }
    }

    internal static unsafe int PluginProc(
        HWND__* hWnd,
        uint nMsg,
        uint wParam,
        void* lParam
    )
    {
        DllModule Module = null;
        int result = 0;
        try
        {
            Module = DllWrapper.module;
            if (nMsg == MP_GET_NAME || nMsg == MP_GET_VERSION)
            {
                GetTextHandler handler = (nMsg == MP_GET_NAME) ? Module.GetName : Module.GetVersion;
                string text = null;
                if (null != handler)
                {
                    handler(out text);
                }
                if (null != text)
                {
                    // wParam is the size of the editor's buffer in characters, with the null.
                    fixed (char* source = text)
                    {
                        lstrcpynW((char*)lParam, source, (int)wParam);
                    }
                    // lstrcpynW copies at most wParam - 1 characters and then a null. With wParam
                    // 260 and a 300-character name, 259 characters are copied, yet the result
                    // still reports the full 300.
                    result = text.Length;
                }
            }
            else if (nMsg == MP_PRE_TRANSLATE_MSG)
            {
                result = PreTranslateMessage(Module, hWnd, (tagMSG*)lParam) ? 1 : 0;
            }
        }
        catch (System.Exception Ex)
        {
            if (null != Module)
            {
                Module.ErrorMessage(hWnd, Ex);
            }
            else
            {
                ErrorMessage(hWnd, Ex);
            }
        }
        return result;
    }

    private static unsafe bool PreTranslateMessage(DllModule Module, HWND__* hWnd, tagMSG* msg)
    {
        IntPtr handle = (IntPtr)hWnd;
        // Key message lParam: repeat count in bits 0-15, Alt in bit 29, the previous key state in
        // bit 30 and the transition state in bit 31.
        int keyData = (int)(long)msg->lParam;
        // keyData keeps only the low 32 bits of the pointer-sized lParam. With 0x20000001, repeat
        // is 1 and alt is true, while previous and convert stay false.
        int repeat = keyData & 65535;
        bool alt = 0 != (keyData >> 29 & 1);
        bool previous = 0 != (keyData >> 30 & 1);
        bool convert = 0 != (keyData >> 31 & 1);
        switch (msg->message)
        {
            case WM_KEYDOWN:
                // A handler the plug-in lacks counts as false, so PluginProc answers 0 for the
                // message.
                return null != Module.OnKeyDown && Module.OnKeyDown(handle, (int)msg->wParam, repeat, previous);
            case WM_CHAR:
                return null != Module.OnChar && Module.OnChar(handle, (char)msg->wParam, repeat, alt, previous, convert);
            case WM_SYSKEYDOWN:
                return null != Module.OnSysKeyDown && Module.OnSysKeyDown(handle, (int)msg->wParam, repeat, alt, previous);
            case WM_IME_COMPOSITION:
                // The GCS_RESULTSTR bit is read from the message's lParam, so composition updates
                // that carry no finished string go no further.
                if (0 == (keyData & GCS_RESULTSTR) || null == Module.OnImeChar)
                {
                    return false;
                }
                // The first ImmGetCompositionStringW call, with no buffer and size 0, only asks
                // for the length. For example, 6 bytes make a 3-character array, which the second
                // call then fills.
                HIMC__* context = ImmGetContext(msg->hwnd);
                // Sizes are in bytes, two to a character.
                char[] input = new char[ImmGetCompositionStringW(context, GCS_RESULTSTR, null, 0) / 2];
                fixed (char* buffer = input)
                {
                    ImmGetCompositionStringW(context, GCS_RESULTSTR, buffer, (uint)input.Length * 2);
                }
                ImmReleaseContext(msg->hwnd, context);
                return Module.OnImeChar(handle, new string(input));
        }
        return false;
    }
}
