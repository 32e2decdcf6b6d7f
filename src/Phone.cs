using UnityEngine;

/// <summary>
/// The phone of the level intro. It starts hidden; each NextMessage shows the next message under
/// the ones already shown, as in a chat.
/// </summary>
public class Phone : MonoBehaviour
{
    public static Phone Instance = null;

    public GameObject phone;
    // In the order they arrive.
    public GameObject[] messages = new GameObject[0];

    private int shownMessages;

    void Awake()
    {
        Instance = this;

        shownMessages = 0;
        for (int i = 0; i < messages.Length; i++)
        {
            if (messages[i])
            {
                messages[i].SetActive(false);
            }
        }
        HidePhone();
    }

    void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void NextMessage()
    {
        if (shownMessages < messages.Length)
        {
            if (messages[shownMessages])
            {
                messages[shownMessages].SetActive(true);
            }
            shownMessages++;
        }
    }

    public void ShowPhone()
    {
        if (phone)
        {
            phone.SetActive(true);
        }
    }

    public void HidePhone()
    {
        if (phone)
        {
            phone.SetActive(false);
        }
    }
}
