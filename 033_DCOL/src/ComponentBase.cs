/// <summary>
/// Abstract base for components that subclasses drive through Enter, holding a RequestOptions and
/// an IReceiverNotifications reference that callers can replace at any time.
/// </summary>
internal abstract class ComponentBase
{
    private RequestOptions primaryState;

    private IReceiverNotifications secondaryState;

    public abstract void Enter();

    public RequestOptions PrimaryState
    {
        get
        {
            return primaryState;
        }
        set
        {
            primaryState = value;
        }
    }

    public IReceiverNotifications SecondaryState
    {
        get
        {
            return secondaryState;
        }
        set
        {
            secondaryState = value;
        }
    }

    public ComponentBase()
    {
    }

    /// <summary>
    /// Sets only PrimaryState; SecondaryState stays null until assigned.
    /// </summary>
    public ComponentBase(RequestOptions requestOptions)
    {
        PrimaryState = requestOptions;
    }

    /// <summary>
    /// Does nothing unless a subclass overrides it.
    /// </summary>
    public virtual void Reset()
    {
    }
}
