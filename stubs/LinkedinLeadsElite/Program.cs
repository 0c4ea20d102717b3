// Stand-in for the application that the updater keeps current (not the real one): the smallest program
// whose file version is set when it is built (-p:Version=...); it runs until it is ended.
using System.Threading;

static class Program
{
    static void Main()
    {
        Thread.Sleep(Timeout.Infinite);
    }
}
