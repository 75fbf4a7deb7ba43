using UnityEngine;

public class MyTimeout
{
    public bool Stop = true;
    public float waitTime = 5;
    public UnityEngine.Events.UnityEvent onTimeout;
    private float _extra_time_out = 5;

    private float _start_time;

    /// <summary>
    /// Fraction of waitTime elapsed; e.g. 2.5 s into a 5 s wait gives 0.5, and it exceeds 1 once
    /// overdue.
    /// </summary>
    public float GetFillTime { get { return (Time.time - _start_time) / waitTime; } }

    public void Reset(float wait_time, UnityEngine.Events.UnityAction on_timeout, float extra_time = 5)
    {
        Stop = false;
        _extra_time_out = extra_time;
        waitTime = wait_time;
        _start_time = Time.time;
        if (onTimeout == null)
            onTimeout = new UnityEngine.Events.UnityEvent();
        onTimeout.RemoveAllListeners();
        onTimeout.AddListener(on_timeout);
    }

    public bool Update()
    {
        if (Stop)
            return false;

        // After firing, the timer restarts with the extra time, so on_timeout repeats every
        // extra_time seconds until Stop is set.
        if (Time.time > _start_time + waitTime)
        {
            //Timeout
            onTimeout.Invoke();
            _start_time = Time.time;
            waitTime = _extra_time_out;
        }

        return true;
    }

    public void ReverseUpdate()
    {
        if (Stop)
            return;
        // Moves the start time toward now by two frames' time: one keeps pace with the clock, the
        // other winds back elapsed time at the same rate it accrued.
        _start_time = Mathf.MoveTowards(_start_time, Time.time, Time.deltaTime * 2);
    }
}
