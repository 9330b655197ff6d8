using System;
using System.Collections.Generic;
using UnityEngine;

public enum PAGE
{
    MAIN,
    OPTIONS,
    CREDITS
}

public class MenuManager : MonoBehaviour
{
    private static Action<PAGE> s_onNextMenu = null;
    private static Action<PAGE> s_onPreviousMenu = null;

    protected Stack<PAGE> m_pages = new Stack<PAGE>();

    public static void RegisterOnNextMenu(Action<PAGE> callback, bool register)
    {
        Galnovo.DelegateExtensions.Register(ref s_onNextMenu, callback, register, true);
    }

    public static void RegisterOnPreviousMenu(Action<PAGE> callback, bool register)
    {
        Galnovo.DelegateExtensions.Register(ref s_onPreviousMenu, callback, register, true);
    }

    public void GoToPage(PAGE page)
    {
        m_pages.Push(page);
        s_onNextMenu?.Invoke(page);
    }

    /// <summary>
    /// Shows the previous page again; from the first page there is nowhere to go back to.
    /// </summary>
    public void GoBack()
    {
        if (m_pages.Count < 2)
        {
            return;
        }

        m_pages.Pop();
        s_onPreviousMenu?.Invoke(m_pages.Peek());
    }
}
