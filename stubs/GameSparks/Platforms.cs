// Stand-in for GameSparks' platform object (GS.GSPlatform).
namespace GameSparks.Platforms
{
    public class PlatformBase
    {
        public string UserId { get; set; }
    }
}
