namespace S
{
    // The player's feedback, sent to the studio.
    public class SendFeedback
    {
        public string caption;
        public string description;
        public string email;
    }
}
