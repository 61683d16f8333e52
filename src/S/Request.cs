namespace S
{
    // A request to the game server: the one part that is set says what is asked.
    public class Request
    {
        public SendFeedback SendFeedback { get; set; }
        public DeleteUserRequest DeleteUserRequest { get; set; }
        public UsePromo UsePromo { get; set; }
    }
}
