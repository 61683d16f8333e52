namespace S
{
    // Asks the server to delete the player's account.
    public class DeleteUserRequest
    {
    }
}
