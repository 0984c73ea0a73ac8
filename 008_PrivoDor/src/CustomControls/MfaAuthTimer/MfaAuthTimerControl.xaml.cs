/*
 * Draws a countdown as an arc whose EndAngle a storyboard sweeps up to 270 degrees over a 30- or
 * 60-second period, chosen by SetThirtySecondTimer, while counterLabel shows the whole seconds
 * left. Each start detaches the storyboard handlers, sets up the shared animation and reattaches
 * them. Every clock tick writes SecondsRemaining, and when it reaches 0 the property setter
 * immediately starts a new full sweep. Setting IsTimerChanged to true resumes mid-period from
 * RemainingOtpTime instead. Elapsed is raised from the storyboard's Completed event while the
 * control is visible, and unloading drops the storyboard until the next start.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;

namespace PrivoDor.CustomControls.MfaAuthTimer
{
    /// <summary>
    /// Interaction logic for MfaAuthTimerControl.xaml
    /// </summary>
    public partial class MfaAuthTimerControl : UserControl
    {
        /// <summary>
        /// Shared by every start and by Stop; Unloaded sets it to null and StartAnimation recreates
        /// it.
        /// </summary>
        private Storyboard _storyboard = new Storyboard();
        /// <summary>
        /// Created on the first start and then reused, with only From, To and Duration changed.
        /// </summary>
        private DoubleAnimation animation;
        private TimeSpan duration;
        /// <summary>
        /// The length in seconds of the current sweep, which the tick handler counts down from.
        /// </summary>
        private int seconds;
        /// <summary>
        /// Its change callback only copies the value into counterLabel, and it runs for every
        /// change, including binding-driven ones.
        /// </summary>
        public static readonly DependencyProperty SecondsRemainingProperty =
           DependencyProperty.Register("SecondsRemaining", typeof(int), typeof(MfaAuthTimerControl),
                                new PropertyMetadata(0, CheckAndRestartAnimation));

        public static readonly DependencyProperty SetThirtySecondTimerProperty =
            DependencyProperty.Register("SetThirtySecondTimer", typeof(bool), typeof(MfaAuthTimerControl),
                                new PropertyMetadata(false));

        /// <summary>
        /// Only a change to true triggers a resume. To resume again, the value must go back to
        /// false first, because the callback fires only on an actual change.
        /// </summary>
        public static readonly DependencyProperty IsTimerChangedProperty =            
            DependencyProperty.Register("IsTimerChanged", typeof(bool), typeof(MfaAuthTimerControl),
                new PropertyMetadata(false, TimerPropertyChanged));

        /// <summary>
        /// The seconds to resume from when IsTimerChanged turns true. A value of 0 keeps the
        /// current SecondsRemaining.
        /// </summary>
        public static readonly DependencyProperty RemainingOtpTimeProperty =
            DependencyProperty.Register("RemainingOtpTime", typeof(int), typeof(MfaAuthTimerControl), new PropertyMetadata(0));

        public static readonly DependencyProperty IsLoadedAfterHwChangedProperty =
           DependencyProperty.Register("IsLoadedAfterHwChanged", typeof(bool), typeof(MfaAuthTimerControl), new PropertyMetadata(false));


        public MfaAuthTimerControl()
        {
            InitializeComponent();
        }      

        /// <summary>
        /// The arc runs from fromAngle to 270 over the chosen duration, so a full sweep covers 360
        /// degrees: 12 per second for 30 s, or 6 per second for 60 s. When resuming, fromAngle is
        /// moved forward by the seconds already spent. For example, with 30 s and 26 s left,
        /// (30-26)*12-90 = -42. With 10 s left, (22-10)*12 = 144. With 60 s and 50 s left, 10*6-90
        /// = -30.
        /// </summary>
        private void StartAnimation(bool restartTimer, bool IsThirtySecTimer = false, int remainingTime = 0)
        {
            if (remainingTime != 0)
            {
                // This goes through the property setter, so the 0 check in the setter applies, but
                // it is skipped here because 0 is excluded.
                SecondsRemaining = remainingTime;
            }
            // Stop unhooks the handlers before they are added again below, so each start leaves
            // exactly one subscription of each.
            Stop();

            double fromAngle = -90;
            double toAngle = 270;
            if (IsThirtySecTimer)
            {
                if (restartTimer)
                {
                    fromAngle = -90;
                    seconds = 30;
                    duration = TimeSpan.FromSeconds(30);
                }
                else
                {
                    if(SecondsRemaining <= 22)
                    {                        
                        fromAngle = ((22- SecondsRemaining) * 12);
                    }
                    else
                    {
                        fromAngle = ((30 - SecondsRemaining) * 12) - 90;
                    }                    
                    seconds = SecondsRemaining;
                    duration = TimeSpan.FromSeconds(SecondsRemaining);
                }
            }
            else
            {
         
                if (restartTimer)
                {
                    fromAngle = -90;
                    seconds = 60;
                    duration = TimeSpan.FromSeconds(60);
                }
                else
                {
                    if (SecondsRemaining <= 45)
                    {
                        fromAngle = ((45 - SecondsRemaining) * 6);
                    }
                    else
                    {
                        fromAngle = ((60 - SecondsRemaining) * 6) -90;
                    }
                    seconds = SecondsRemaining;
                    duration = TimeSpan.FromSeconds(SecondsRemaining);
                }                
            }

            if (animation is null)
            {
                animation = new DoubleAnimation(fromAngle, toAngle, duration);
            }
            else
            {
                animation.From = fromAngle;
                animation.To = toAngle;
                animation.Duration = duration;
            }

            Storyboard.SetTarget(animation, Arc);
            Storyboard.SetTargetProperty(animation, new PropertyPath(nameof(Arc.EndAngle)));

            // Needed after Unloaded has set the field to null.
            _storyboard ??= new Storyboard();
            _storyboard.Children.Add(animation);
            _storyboard.CurrentTimeInvalidated += Storyboard_CurrentTimeInvalidated;
            _storyboard.Completed += Storyboard_Completed;
            _storyboard.Begin();
        }

        /// <summary>
        /// Counts the whole seconds left of the running sweep into SecondsRemaining (and so into
        /// counterLabel), e.g. 4.6 s into a 30 s sweep gives 26. Assigned through the property, so
        /// reaching 0 starts the next full sweep.
        /// </summary>
        private void Storyboard_CurrentTimeInvalidated(object sender, EventArgs e)
        {
            Clock clock = sender as Clock;
            if (clock?.CurrentTime is null)
                return;

            int remaining = Math.Max(0, seconds - (int)clock.CurrentTime.Value.TotalSeconds);
            if (remaining != SecondsRemaining)
            {
                SecondsRemaining = remaining;
            }
        }

        /// <summary>
        /// The event is suppressed while the control is hidden.
        /// </summary>
        private void Storyboard_Completed(object? sender, EventArgs e)
        {
            if (IsVisible)
                Elapsed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// The field starts out non-null, so calling this before any start only stops an empty
        /// storyboard.
        /// </summary>
        public void Stop()
        {
            if (_storyboard is not null)
            {
                _storyboard.CurrentTimeInvalidated -= Storyboard_CurrentTimeInvalidated;
                _storyboard.Completed -= Storyboard_Completed;
                _storyboard.Stop();
            }
        }

        public event EventHandler Elapsed;
        /// <summary>
        /// The restart logic runs only when code assigns through this wrapper, as the tick handler
        /// and StartAnimation do. A binding or a direct SetValue changes the value without
        /// restarting the sweep.
        /// </summary>
        public int SecondsRemaining
        {
            get { return (int)GetValue(SecondsRemainingProperty); }
            set
            {
                SetValue(SecondsRemainingProperty, value);

                // Reaching 0 starts a fresh full sweep at once, using the period that
                // SetThirtySecondTimer selects at that moment.
                if(SecondsRemaining == 0)
                {
                    if (SetThirtySecondTimer)
                    {
                        StartAnimation(true, SetThirtySecondTimer);
                    }
                    else
                    {
                        StartAnimation(true);
                    }  
                    
                }
            }
        }

        private static void CheckAndRestartAnimation(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            MfaAuthTimerControl control = d as MfaAuthTimerControl;
            if (control is not null)
            {
                control.counterLabel.Content = e.NewValue;
            }
        }

        /// <summary>
        /// This is read at each start, so a change takes effect on the next sweep or resume, not on
        /// the one already running.
        /// </summary>
        public bool SetThirtySecondTimer
        {
            get { return (bool)GetValue(SetThirtySecondTimerProperty); }
            set
            {
                SetValue(SetThirtySecondTimerProperty, value);
            }
        }

        public bool IsTimerChanged
        {
            get { return (bool)GetValue(IsTimerChangedProperty); }
            set
            {
                SetValue(IsTimerChangedProperty, value);
            }
        }
        /// <summary>
        /// Resumes rather than restarts: restartTimer is false, so the arc starts part way round,
        /// based on RemainingOtpTime or the current SecondsRemaining.
        /// </summary>
        private static void TimerPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue == true)
            {
                MfaAuthTimerControl control = d as MfaAuthTimerControl;
                if (control is not null)
                {
                    control.StartAnimation(false, control.SetThirtySecondTimer, control.RemainingOtpTime);
                }
            }
        }

        public int RemainingOtpTime
        {
            get { return (int)GetValue(RemainingOtpTimeProperty); }
            set
            {
                SetValue(RemainingOtpTimeProperty, value);
            }
        }

        public bool IsLoadedAfterHwChanged
        {
            get { return (bool)GetValue(IsLoadedAfterHwChangedProperty); }
            set
            {
                SetValue(IsLoadedAfterHwChangedProperty, value);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        /// <summary>
        /// Stops the storyboard and releases it with the animation. _storyboard stays null
        /// until the next start creates it again.
        /// </summary>
        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (_storyboard is not null)
            {
                _storyboard.CurrentTimeInvalidated -= Storyboard_CurrentTimeInvalidated;
                _storyboard.Completed -= Storyboard_Completed;
                _storyboard.Stop();
            }
            animation = null;
            _storyboard = null;
        }

    }
}
