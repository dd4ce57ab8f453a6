namespace TordaNex
{
    public static class Config
    {
        // The EVMETIA server; the platform project may point it elsewhere before App starts.
        public static string ApiUrl { get; set; } = "http://localhost:5000";
    }
}
