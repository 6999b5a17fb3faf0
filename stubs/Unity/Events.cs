// Stand-in for the Unity engine (UnityEngine.Events): plain.
using System;
using System.Collections.Generic;

namespace UnityEngine.Events;

public delegate void UnityAction();

[Serializable]
public class UnityEvent
{
    private List<UnityAction> m_calls = new List<UnityAction>();

    /// <summary>
    /// Listeners can never be removed here, unlike in Unity.
    /// </summary>
    public void AddListener(UnityAction call) => m_calls.Add(call);

    public void Invoke()
    {
        foreach (UnityAction call in m_calls.ToArray())
            call();
    }
}
