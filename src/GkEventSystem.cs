using System;
using UnityEngine;

public class GkEventSystem : MonoBehaviour
{
    private static Action s_onChangeSelection = null;

    protected GameObject m_selected = null;

    public static void RegisterOnChangeSelection(Action callback, bool register)
    {
        Galnovo.DelegateExtensions.Register(ref s_onChangeSelection, callback, register, true);
    }

    /// <summary>
    /// Selecting the object already selected changes nothing and raises nothing.
    /// </summary>
    public void SetSelectedGameObject(GameObject selected)
    {
        if (selected == m_selected)
        {
            return;
        }

        m_selected = selected;
        s_onChangeSelection?.Invoke();
    }
}
