using UnityEngine;
using System.Collections.Generic;

#region Accel

namespace com.draritec.lib
{
  public static class Accel
  {
    #region events

    public const string EVENT_SHAKE_START = "event_accel_shake_start";
    public const string EVENT_SHAKE_PEAK = "event_accel_shake_peak";
    public const string EVENT_SHAKE_END = "event_accel_shake_end";

    #endregion

    #region settings

    const float smoothingFactor = 0.5f; //0-1 good value: 0.75f, // How close should the smoothed average get to the current reading this frame
    const float averageFactor = 3f; // How fast should the average adjust
    const float peakFactor = 0.6f; // How big a jolt must be to count as a peak
    const float startAverageSpeed = 1.2f; // How often does the peek need to fire to be considered a shake
    const float stopAverageSpeed = 0.3f; // How rarely does the peek need to fire to end a shake
    const float speedAverageTime = 0.6f; //in sec

    #endregion

    #region properties
    public static bool isListening { get; private set; }

    public static bool isShaking { get; private set; }

    //latest results
    public static float shakeSpeed { get; private set; }

    //filtered speed to get rid of tiny wobles
    public static float shakeSpeedFiltered { get; private set; }

    //how much the device jolted this frame
    public static Vector3 curAccel { get; private set; }

    //raw accel data
    static Vector3 accel;

    //averaged
    static Vector3 avgAccel;

    //times of brief accel downs
    static List<float> peaks;

    static bool inPeak = false; //flipped from false->true when accel goes over threshold

    #endregion

    public static void Start()
    {
      if (isListening) return;

      isListening = true;
      isShaking = false;
      inPeak = false;
      shakeSpeed = 0f;
      peaks = new List<float>();
      accel = Input.acceleration;
      // Seeding the average with the current reading keeps the first frame from showing a false
      // jolt.
      avgAccel = accel;
      Events.Listen("events_update", AccelOnUpdate, false);
    }

    public static void Stop()
    {
      if (!isListening) return;

      isListening = false;
      isShaking = false;
      inPeak = false;
      // The update handler checks isListening first, so it never touches the null list.
      peaks = null;
      shakeSpeed = 0f;
      Events.Forget("events_update", AccelOnUpdate);
    }

    // Private

    static void AccelOnUpdate()
    {
      if (!isListening) return;

      //read device accel
      accel = Input.acceleration;

      //smooth it
      avgAccel = Vector3.Lerp(avgAccel, accel, smoothingFactor * Time.deltaTime);
      // The average moves slowly (0.5 * deltaTime per frame), so this difference reacts to sudden
      // motion rather than steady tilt.
      curAccel = avgAccel - accel; //find out how much the device jolted around this frame

      //check for new shake downs
      if (curAccel.magnitude > peakFactor)
      {
        // inPeak makes a jolt that stays over peakFactor for several frames count as one peak.
        if (!inPeak) //we're entering a new shake (down)
        {
          inPeak = true;
          peaks.Add(Time.realtimeSinceStartup);

          //tell the world if needed
          if (isShaking) Events.Send(Accel.EVENT_SHAKE_PEAK);
        }
      }
      else if (inPeak)
      {
        inPeak = false; //we're done with this shake (down)
      }

      //check if the device is getting shook enough
      var maxTime = Time.realtimeSinceStartup - speedAverageTime;
      var peakCount = 0;

      // Walks backwards so RemoveAt doesn't shift unvisited entries, and drops peaks older than
      // speedAverageTime so the list stays bounded.
      for (var i = peaks.Count - 1; i >= 0; i--)
      {
        if (peaks[i] > maxTime) peakCount++;
        else peaks.RemoveAt(i);
      }

      // Peaks per second over the window, e.g. 2 peaks in the last 0.6 s gives 3.33.
      shakeSpeed = peakCount / speedAverageTime; //peaks per second over the last 0.6 secs

      //get rid of tiny jitters, filter it
      shakeSpeedFiltered = Mathf.Lerp(shakeSpeedFiltered, shakeSpeed, averageFactor * Time.deltaTime);

      //do we need to stop shaking ?
      if (isShaking)
      {
        // Stopping needs a far lower rate than starting (0.3 vs 1.2), so rates in between keep the
        // current state instead of flapping.
        if (shakeSpeedFiltered < stopAverageSpeed)
        {
          isShaking = false;
          Events.Send(Accel.EVENT_SHAKE_END);
        }
      }
      else
      {
        //do we need to start shaking ?
        if (shakeSpeedFiltered > startAverageSpeed)
        {
          isShaking = true;
          Events.Send(Accel.EVENT_SHAKE_START);
        }
      }
    }
  }
}
#endregion
