/*
 * Shows the chat history in a scrollable TMP text and sends lines the user submits. On enable it
 * rebuilds the whole text from the chat service's stored messages, scrolls to the bottom and
 * subscribes to new messages; on disable it unsubscribes, so enable and disable always pair up.
 * Each message is coloured by sender authority and escaped so that sender text cannot open TMP
 * tags.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class ChatPanelManager : MonoBehaviour {
    
    [SerializeField] private TMP_Text chatMessages;
    [SerializeField] private TMP_InputField textInput;
    [SerializeField] private ScrollRect chatScrollView;

    /// <summary>
    /// FormatChatMessage indexes this map directly, so any authority missing from it would throw
    /// KeyNotFoundException.
    /// </summary>
    private readonly Dictionary<ChatService.SenderAuthority, Color> senderColors = new Dictionary<ChatService.SenderAuthority, Color> {
        { ChatService.SenderAuthority.User, Color.white },
        { ChatService.SenderAuthority.Administrator, Color.skyBlue },
        { ChatService.SenderAuthority.System, Color.orange },
    };
    
    protected void Awake() {
        // The submit listener is added once here rather than in OnEnable, so toggling the panel
        // never stacks duplicate listeners.
        textInput.onSubmit.AddListener(OnTextInput);
    }
    
    protected void OnEnable() {

        // The text is rebuilt from scratch rather than appended to, so messages received while the
        // panel was disabled still show.
        StringBuilder cm = new StringBuilder();
        
        foreach (ChatService.ChatMessageInfo info in NetworkedServices.Get().Chat().Messages()) {
            cm.Append(FormatChatMessage(info, senderColors));
        }

        chatMessages.text = cm.ToString();
        StartCoroutine(ScrollToEnd(chatScrollView));
        
        Debug.Log("CHATPANEL Registering for chat messages");
        NetworkedServices.Get().Chat().OnChatMessageReceived += OnChatMessageReceived;
    }

    protected void OnDisable() {
        Debug.Log("CHATPANEL Unregistering from chat messages");
        NetworkedServices.Get().Chat().OnChatMessageReceived -= OnChatMessageReceived;
    }

    protected void OnChatMessageReceived(ChatService.ChatMessageInfo messageInfo) {
        // Each formatted message ends in a newline, so appending keeps one message per line.
        chatMessages.text += FormatChatMessage(messageInfo, senderColors); 
        StartCoroutine(ScrollToEnd(chatScrollView));
        
    }

    protected void OnTextInput(string s) {
        // The field is cleared and refocused before the empty check, so a blank or whitespace-only
        // submission still empties the box and keeps focus.
        textInput.text = "";
        textInput.ActivateInputField();
        s = s.Trim();
        if (s.Length == 0) return;
        NetworkedServices.Get().Chat().SendChatMessage(s);
    }
    
    protected static string FormatChatMessage(ChatService.ChatMessageInfo messageInfo, IDictionary<ChatService.SenderAuthority,Color> senderColors) {
        // ToHtmlStringRGB drops alpha; for a User sender, white becomes "FFFFFF", giving
        // "<color=#FFFFFF>[alias] text</color>\n".
        string color = ColorUtility.ToHtmlStringRGB(senderColors[messageInfo.senderAuthority]);
        return $"<color=#{color}>[{EscapeRichText(messageInfo.senderAlias)}] {EscapeRichText(messageInfo.message)}</color>\n";
    }

    private static string EscapeRichText(string s) {
        // A zero-width space after '<' keeps TMP from reading the text as a tag.
        return s?.Replace("<", "<\u200B");
    }
    
    protected static IEnumerator ScrollToEnd(ScrollRect scrollRect) {
        // Waiting until the end of the frame lets the layout take in the new text first;
        // verticalNormalizedPosition 0 is the bottom of the view.
        yield return new WaitForEndOfFrame();
        scrollRect.verticalNormalizedPosition = 0;
    }
}
