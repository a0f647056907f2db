/*
 * Opens and closes the escape menu when Escape is pressed (unless chat was open) or when the
 * altEscapeMenu button is pressed. The canvas group's interactable flag serves as the open or
 * closed state. Opening resets the menu stack to "main", fades the background in and, unless main
 * is set, requests focus; closing fades out, clears the menus and releases that focus.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

public class EscapeMenuManager : MonoBehaviour
{
    public static EscapeMenuManager Instance;

    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private Image background;
    [SerializeField] private MenuManager menuManager;

    public bool main;

    private void Awake()
    {
        Instance = this;
    }

    private void Update()
    {
        if (InputManager.Instance.GetButtonDown("altEscapeMenu") || (Input.GetKeyDown(KeyCode.Escape) && !ChatManager.Instance.chatWasOpen))
        {
            ToggleEscapeMenu();
        }
    }

    public void ToggleEscapeMenu()
    {
        if (canvasGroup.interactable)
        {
            DisableEscapeMenu();
        }
        else
        {
            EnableEscapeMenu();
        }
    }

    public void EnableEscapeMenu()
    {
        menuManager.ClearOpenMenues();
        menuManager.RequestMenuForced("main");

        // 150/255 leaves the background about 59% opaque.
        background.DOFade(150f/255f, 0.3f).SetEase(Ease.OutExpo);
        Fluff.EnableCanvasGroup(canvasGroup);

        // Each enable and disable is paired through the interactable toggle, which keeps
        // FocusManager's request count balanced.
        if (!main && FocusManager.Instance)
            FocusManager.Instance.RequestFocus();
    }

    public void DisableEscapeMenu()
    {
        background.DOFade(0f, 0.3f).SetEase(Ease.OutExpo);
        Fluff.DisableCanvasGroup(canvasGroup);
        menuManager.ClearOpenMenues();

        if (!main && FocusManager.Instance)
            FocusManager.Instance.RelieveFocus();
    }
}
