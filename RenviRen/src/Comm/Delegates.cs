/*
 * Declares the delegate types of the communication subsystem. Each one only fixes a callback
 * signature; nothing here raises or subscribes to them. Several carry the CommConversation they
 * concern, and the two message callbacks pass channel, sender and text as separate strings.
 */
using System;
using RenviRen.Comm;
using RenviRen.Simulation;

namespace RenviRen.Comm
{
    public delegate void ButtonRequested(object sender, string buttonID, int nextState, CommConversation conversation);
    /// <summary>
    /// Takes the same parameters as ButtonRequested, plus an object tag that is handed through to
    /// the handler.
    /// </summary>
    public delegate void ButtonRequestedWithTag(object sender, string buttonID, int nextState, CommConversation conversation, object tag);
    public delegate void CallPickedUp();
    public delegate void CallerCancelsDynamicIncoming();
    public delegate void CommunicationAnswered();
    public delegate void CommunicationComplete(CommConversation conversation);
    public delegate void CommunicationIncomingMessage(CommConversation conversation, String channel, String sender, String text);
    public delegate void CommunicationInterrupted(CommConversation conversation);
    public delegate void CommunicationOutgoingMessage(CommConversation conversation, String channel, String sender, String text);
    public delegate void ConversationBitFloated(string channel, string sender, string text);
    public delegate void CurrentConversationChanged();
    public delegate void DynamicIncomingCallsChanged(string id);
    public delegate void IncomingCallsChanged();
    public delegate void OnSendItemToNotebook(string text);
    /// <summary>
    /// Adds a numTextBoxes count to the ButtonRequested parameters.
    /// </summary>
    public delegate void SpecialButtonRequested(object sender, string buttonID, int nextState, CommConversation conversation, int numTextBoxes);
    public delegate void TerminateConversation(CommConversation conversation);
    public delegate void UpdateState();
}
