namespace AppUpdater
{
    // the timer of Form1_Load: a System.Timers.Timer under its own name
    public class TimerPlus : System.Timers.Timer
    {
    }
}
