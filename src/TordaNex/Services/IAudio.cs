namespace TordaNex.Services
{
    // The notification sound, played by the platform project.
    public interface IAudio
    {
        void PlayAudio();
    }
}
