using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The scene's dialogs: child panels named after them, shown one at a time over a background
/// button. Level pauses while one is open.
/// </summary>
public class Dialog : MonoBehaviour
{
    /// <summary>
    /// True from Show until the dialog closes, the wait of a delayed dialog included.
    /// </summary>
    public static bool open = false;
    public static Dialog dialog = null;

    public GameObject background;

    private class Request
    {
        public string name;
        public System.Action yes;
        public System.Action no;
        public int delay;
        public bool cancel;
    }

    private Request current;
    private Queue<Request> queued = new Queue<Request>();

    /// <summary>
    /// Makes this the scene's dialog and hides every panel.
    /// </summary>
    public void Init()
    {
        dialog = this;
        open = false;
        current = null;
        queued.Clear();
        foreach (Transform child in transform)
        {
            child.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the named panel after delay fixed steps. With queue set, it waits while another
    /// dialog is open; otherwise it takes that dialog's place. With cancel set, a click on the
    /// background answers no.
    /// </summary>
    public static void Show(string name, System.Action yes = null, System.Action no = null, bool queue = false, int delay = 0, bool cancel = true)
    {
        Request request = new Request { name = name, yes = yes, no = no, delay = delay, cancel = cancel };
        if (open && queue)
        {
            dialog.queued.Enqueue(request);
            return;
        }
        dialog.Open(request);
    }

    private void Open(Request request)
    {
        if (current != null)
        {
            Hide();
        }
        current = request;
        open = true;
        if (request.delay <= 0)
        {
            Appear();
        }
    }

    private void Appear()
    {
        background.SetActive(true);
        transform.Find(current.name).gameObject.SetActive(true);
    }

    private void Hide()
    {
        background.SetActive(false);
        transform.Find(current.name).gameObject.SetActive(false);
        current = null;
        open = false;
    }

    void FixedUpdate()
    {
        if (current != null && current.delay > 0)
        {
            current.delay--;
            if (current.delay == 0)
            {
                Appear();
            }
        }
    }

    /// <summary>
    /// Hides the open panel with no answer, then opens a queued one.
    /// </summary>
    public void Close()
    {
        Answer(null);
    }

    public void Yes()
    {
        if (current != null)
        {
            Answer(current.yes);
        }
    }

    public void No()
    {
        if (current != null)
        {
            Answer(current.no);
        }
    }

    public void BackgroundClick()
    {
        if (current != null && current.cancel)
        {
            No();
        }
    }

    /// <summary>
    /// The answer runs after the panel has closed and a queued dialog has opened.
    /// </summary>
    private void Answer(System.Action action)
    {
        if (current == null)
        {
            return;
        }
        Hide();
        if (queued.Count > 0)
        {
            Open(queued.Dequeue());
        }
        if (action != null)
        {
            action();
        }
    }
}
