// Stand-in for the Dialogue System's DialogueSystemEvents component (PixelCrushers.DialogueSystem): turns the
// conversation messages that its GameObject receives (OnConversationStart, OnConversationLine ...) into UnityEvents.
using System;
using UnityEngine;
using UnityEngine.Events;

namespace PixelCrushers.DialogueSystem
{
    /// <summary>
    /// Only conversation events are handled here, while the Dialogue System's component also has
    /// bark, sequence and quest event groups.
    /// </summary>
    public class DialogueSystemEvents : MonoBehaviour
    {
        [Serializable]
        public class TransformEvent : UnityEvent<Transform>
        {
        }

        [Serializable]
        public class SubtitleEvent : UnityEvent<Subtitle>
        {
        }

        [Serializable]
        public class ResponsesEvent : UnityEvent<Response[]>
        {
        }

        [Serializable]
        public class ConversationEvents
        {
            public TransformEvent onConversationStart = new TransformEvent();
            public TransformEvent onConversationEnd = new TransformEvent();
            public TransformEvent onConversationCancelled = new TransformEvent();
            public SubtitleEvent onConversationLine = new SubtitleEvent();
            public SubtitleEvent onConversationLineEnd = new SubtitleEvent();
            public ResponsesEvent onConversationResponseMenu = new ResponsesEvent();
        }

        public ConversationEvents conversationEvents = new ConversationEvents();

        public void OnConversationStart(Transform actor)
        {
            conversationEvents.onConversationStart.Invoke(actor);
        }

        public void OnConversationEnd(Transform actor)
        {
            conversationEvents.onConversationEnd.Invoke(actor);
        }

        public void OnConversationCancelled(Transform actor)
        {
            conversationEvents.onConversationCancelled.Invoke(actor);
        }

        public void OnConversationLine(Subtitle subtitle)
        {
            conversationEvents.onConversationLine.Invoke(subtitle);
        }

        public void OnConversationLineEnd(Subtitle subtitle)
        {
            conversationEvents.onConversationLineEnd.Invoke(subtitle);
        }

        public void OnConversationResponseMenu(Response[] responses)
        {
            conversationEvents.onConversationResponseMenu.Invoke(responses);
        }
    }
}
