namespace SolmeVel.Dependencies
{
    // Turns the screen, from DependencyService: the workout list turns iOS to landscape before
    // the exercise video.
    public interface IOrientationService
    {
        void Landscape();
    }
}
