/*
 * A feedback form that sends the typed text and email to the server and turns off future rating
 * prompts. Awake injects dependencies and sets the send button's state from the starting text.
 * Send posts the request without waiting for a reply, shows a thank-you box and closes the screen.
 * NeverRate only stops the rating prompts and closes.
 */
using LordaraLib.SharedLogic.Modules;
using LordaraLib.ServerClientUtils;
using static LordaraLib.SharedLogicClient.SharedLogicCommand;
using LordaraLib.UI;
using S;
using UnityEngine;
using UnityEngine.UI;
using UnityDI;

public partial class SendFeedbackScreen : MonoBehaviour
{
    [Inject] private Gui _gui;
    [Inject] private RequestQueue _requestQueue;
    [Inject] private LocalizationData _localization;
    [SerializeField] private InputField _feedback;
    [SerializeField] private InputField _email;
    [SerializeField] private Button _sendButton;

    private void Awake()
    {
        ContainerHolder.Container.BuildUp(this);
        OnFeedbackChanged(_feedback.text);
    }

    public void NeverRate()
    {
        RateGameModule.NeverRateGame();
        Close();
    }

    public void Close()
    {
        _gui.Close(gameObject);
    }

    public void Send()
    {
        RateGameModule.NeverRateGame();

        // The empty callback ignores the reply, so the thank-you box below appears whether or not
        // sending succeeds.
        _requestQueue.SendRequest("Feedback", new Request
        {
            SendFeedback = new SendFeedback
            {
                caption = "Feedback",
                description = _feedback.text,
                email = _email.text
            }
        }, (response, collection) => { });


        GenericMessageBoxDef msgDef = new GenericMessageBoxDef();
        msgDef.Caption = _localization.Get("Message");
        msgDef.Description = _localization.Get("ThanksForFeedback");
        msgDef.ButtonALabel = _localization.Get("SystemOK");
        msgDef.ButtonAAction = () => { };
        msgDef.AutoHide = true;
        GenericMessageBoxScreen.Show(msgDef);


        Close();
    }

    public void OnFeedbackChanged(string text)
    {
        // Sending needs more than three characters: 'abcd' enables the button, 'abc' does not.
        _sendButton.interactable = text.Length > 3;
    }

    public void OnMailChanged(string text)
    {
    }
}
