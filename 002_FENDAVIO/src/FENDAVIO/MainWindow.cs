using System.Threading;

namespace FENDAVIO
{
    /// <summary>
    /// Holds the STA thread that runs Program.Main2; ProcessIcons starts it and aborts it on a stop.
    /// </summary>
    public static class MainWindow
    {
        public static Thread mappingThread;
    }
}
