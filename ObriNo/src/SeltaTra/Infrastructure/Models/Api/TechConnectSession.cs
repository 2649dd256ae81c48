namespace SeltaTra.Infrastructure.Models.Api
{
    /// <summary>
    /// A remote support session request, as sent to the API server.
    /// </summary>
    public class TechConnectCreateSession
    {
    }

    /// <summary>
    /// A remote support session, as the API server answers it.
    /// </summary>
    public class TechConnectSession
    {
    }
}
