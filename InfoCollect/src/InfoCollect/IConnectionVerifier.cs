namespace InfoCollect
{
    /// <summary>
    /// Tests whether an account can log in to a host.
    /// </summary>
    public interface IConnectionVerifier
    {
        bool TestConnection(string host, int port, string account, string password);
    }
}
