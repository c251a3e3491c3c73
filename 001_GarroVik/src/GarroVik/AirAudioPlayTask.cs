using System;
using AVFoundation;
using Foundation;
using Serilog;

namespace GarroVik
{
    /// <summary>
    /// Plays the received voice clips of the remote-support chat, one at a time. Device names the
    /// device whose clip is playing; a clip started as not yet played (autoPlay) lets the chat go
    /// on to the next unplayed clip when it finishes.
    /// </summary>
    public class AirAudioPlayTask
    {
        static AirAudioPlayTask _instance;
        static readonly object _locker = new object();

        public static AirAudioPlayTask ShareInstance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_locker)
                    {
                        if (_instance == null)
                        {
                            _instance = new AirAudioPlayTask();
                        }
                    }
                }
                return _instance;
            }
        }

        AVAudioPlayer _player;
        TaskInfo _task;

        public event EventHandler<TaskInfo> StartPlay;
        public event EventHandler<TaskInfo> FinishedPlay;
        public event EventHandler<TaskInfo> StopPlay;

        public string Device { get; private set; } = string.Empty;

        public bool IsAutoPlay { get; private set; }

        /// <summary>
        /// Stops the clip playing now, then plays this one and marks it read. A clip the player
        /// cannot open or start is reported as stopped.
        /// </summary>
        public void Play(TaskInfo task, bool autoPlay)
        {
            Stop(Device);
            try
            {
                var player = AVAudioPlayer.FromUrl(NSUrl.FromFilename(task.FilePath));
                if (player == null)
                {
                    StopPlay?.Invoke(this, task);
                    return;
                }
                _player = player;
                _task = task;
                Device = task.Device.DeviceID;
                IsAutoPlay = autoPlay;
                task.IsRead = true;
                player.FinishedPlaying += (sender, e) =>
                {
                    if (_player == player)
                    {
                        release();
                        FinishedPlay?.Invoke(this, task);
                    }
                };
                StartPlay?.Invoke(this, task);
                if (!player.Play())
                {
                    release();
                    StopPlay?.Invoke(this, task);
                }
            }
            catch (Exception ex)
            {
                Log.Warning(ex, "AirAudioPlayTask.Play");
            }
        }

        /// <summary>
        /// Stops the clip playing for the device, if any.
        /// </summary>
        public void Stop(string deviceId)
        {
            if (_task != null && Device.Compare(deviceId))
            {
                Stop(_task);
            }
        }

        /// <summary>
        /// Stops the clip if it is the one playing.
        /// </summary>
        public void Stop(TaskInfo task)
        {
            if (_player == null || _task != task)
            {
                return;
            }
            _player.Stop();
            release();
            StopPlay?.Invoke(this, task);
        }

        void release()
        {
            if (_player != null)
            {
                _player.Dispose();
                _player = null;
            }
            _task = null;
            Device = string.Empty;
            IsAutoPlay = false;
        }
    }
}
