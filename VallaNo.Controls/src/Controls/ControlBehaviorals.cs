/*
 * Static, settable click-and-linger delay shared by all code, defaulting to 0.25 seconds.
 */
using System;

namespace VallaNo.Windows.Controls
{
  public static class ControlBehaviorals
  {
    public static TimeSpan ClickAndLingerTime { get; set; } = TimeSpan.FromSeconds(0.25);
  }
}
