using CalroVel.DataTrack;
using CalroVel.Entity.DataTrack;
using System;
using System.Windows.Media;

namespace BookUI.WPF.Helper
{
    /// <summary>
    /// Plays the audio behind a hot area; one sound at a time.
    /// </summary>
    public class HotAreaPlayer
    {
        private MediaPlayer player;
        private string trackId;

        public void Play(string file, string trackId)
        {
            Player_MediaEnded(null, null);
            if (player == null)
            {
                player = new MediaPlayer();
                player.MediaEnded += Player_MediaEnded;
            }
            this.trackId = trackId;
            player.Open(new Uri(file, UriKind.Absolute));
            player.Play();
        }

        /// <summary>
        /// Stops the sound and ends its usage record; also called when the reader closes.
        /// </summary>
        public void Player_MediaEnded(object sender, EventArgs e)
        {
            if (player != null)
            {
                player.Stop();
                player.Close();
            }
            if (!string.IsNullOrEmpty(trackId))
            {
                TrackService.SingleTon.TrackDataEnd<RecOpenRes>(trackId);
                trackId = null;
            }
        }
    }
}
