/*
 * Runs one shared countdown on the Xamarin.Forms device timer, decrementing Remaining each second,
 * raising OnTimerChange on every tick and OnTimerDone once it reaches zero or below.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace SolmeVel
{
    // The rest timer: counts down, once a second, from the "timer_remaining" setting or from
    // Remaining when that is set after the setting.
    public class Timer
    {
        public static Timer Instance { get; } = new Timer();

        int run;

        public string State { get; private set; } = "STOPPED";
        public int Remaining { get; set; }

        public event Action<int> OnTimerChange;
        public event Action OnTimerDone;
        public event Action OnTimerStop;

        public void StartTimer()
        {
            // Only an unset or spent Remaining is refilled. If the setting is missing or not
            // numeric, a Remaining of 0 ticks once to -1, reports -1 and finishes.
            if (Remaining <= 0 && int.TryParse(LocalDBManager.Instance.GetDBSetting("timer_remaining")?.Value, out var seconds))
                Remaining = seconds;
            State = "RUNNING";
            var thisRun = ++run;
            Device.StartTimer(TimeSpan.FromSeconds(1), () =>
            {
                // Each start takes a new run number. A restart or CancelRunningTimer bumps run, so
                // callbacks from earlier starts fail this check and stop.
                if (thisRun != run || State != "RUNNING")
                    return false;
                Remaining--;
                OnTimerChange?.Invoke(Remaining);
                if (Remaining > 0)
                    return true;
                State = "STOPPED";
                OnTimerDone?.Invoke();
                return false;
            });
        }

        public Task StopTimer()
        {
            CancelRunningTimer();
            OnTimerStop?.Invoke();
            return Task.CompletedTask;
        }

        // Stops the countdown without telling anyone.
        public void CancelRunningTimer()
        {
            run++;
            State = "STOPPED";
            Remaining = 0;
        }
    }
}
