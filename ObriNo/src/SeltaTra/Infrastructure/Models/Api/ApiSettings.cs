using System.ComponentModel;

namespace SeltaTra.Infrastructure.Models.Api
{
    /// <summary>
    /// Where the API server is (read by ApiService through ISettingsService).
    /// </summary>
    public class ApiSettings
    {
        [DefaultValue("https://api.service.example/api/")]
        public string ApiBaseAddress { get; set; }
    }
}
