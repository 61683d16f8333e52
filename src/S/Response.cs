namespace S
{
    // The server's answer to a request; what it returns comes as the data beside it.
    public class Response
    {
    }
}
