/*
 * Shows toast notifications at four levels, each passing its text and a fixed style name to
 * ToastNotification.Show.
 */
using System.Timers;
using UnityEngine;

public class NotificationsService : MonoBehaviour
{
    public void Info(string text)
    {
        ToastNotification.Show(text, "info");
    }

    public void Alert(string text)
    {
        ToastNotification.Show(text, "alert");
    }

    public void Error(string text)
    {
        ToastNotification.Show(text, "error");
    }

    public void Success(string text)
    {
        ToastNotification.Show(text, "success");
    }
}
