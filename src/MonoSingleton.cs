using UnityEngine;

/// <summary>
/// This provides MonoBehavior with singleton property.
/// </summary>
/// <typeparam name="T"></typeparam>
public abstract class MonoSingleton<T> : MonoBehaviour where T : MonoSingleton<T>
{
    protected static T instance;
    public static T Inst => instance;

    protected static void RegisterInst(T inst)
    {
        // A newer instance replaces the old one; Destroy removes only the old component, not its
        // GameObject.
        if(instance)
            Destroy(instance);
        
        instance = inst;
    }

    /// <summary>
    /// Subclasses that override Awake must call base.Awake, or Inst is never set.
    /// </summary>
    protected virtual void Awake()
    {
        RegisterInst(this as T);
    }
}
