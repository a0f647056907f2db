/// <summary>
/// An object the local player can look at and use with the interact button.
/// </summary>
public interface IInteractable
{
    string GetInteractMessage();
    void OnInteract();
    void OnStopInteract();
    bool IsInteracting();
}
