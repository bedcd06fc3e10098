// Stand-in for CodeStage Anti-Cheat Toolkit: the speed hack detector, which never runs here.
namespace CodeStage.AntiCheat.Detectors
{
    public class SpeedHackDetector
    {
        public static void StopDetection() { }
    }
}
