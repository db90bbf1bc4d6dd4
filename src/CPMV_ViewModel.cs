/*
 * Holds the values the input window binds to and turns them into a volume request. Each input
 * property reads and writes straight through to persisted user settings and saves on every set, so
 * the last values entered reappear the next time the command runs. Generate parses width and
 * height as integers and level as a number, then passes them with the side and mode flags to the
 * model.
 */
using Autodesk.AutoCAD.ApplicationServices;
using CPMV.Properties;
using System;
using System.Collections.Generic;
using UI_Functions;
using User_Functions;
namespace CPMV
{
    public class CPMV_ViewModel : base_vm
    {
        public List<string> Direction_List { get; private set; }
        public List<string> Mode_List { get; private set; }

        public CPMV_ViewModel()
        {
            // These strings must match the literal comparisons in IsLeft and Generate; any other
            // direction counts as right and any other mode builds loose solids.
            Direction_List = new List<string> { "Left","Right"};
            Mode_List = new List<string> { "Solid","Block"};
        }

        #region Setters and Getters
        private string _width, _height, _direction, _mode;
        public string Height
        {
            get => Settings.Default.vol_height;
            set
            {
                _height = value;
                Settings.Default.vol_height = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Height));
            }
        }
        public string Selected_Mode
        {
            get => Settings.Default.vol_mode;
            set
            {
                _mode = value;
                Settings.Default.vol_mode = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Selected_Mode));
            }
        }
        public string Level
        {
            get => Settings.Default.vol_level;
            set
            {
                _height = value;
                Settings.Default.vol_level = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Level));
            }
        }
        public string Direction
        {
            get => Settings.Default.vol_direction;
            set
            {
                _direction = value;
                Settings.Default.vol_direction = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Direction));
            }
        }
        /// <summary>
        /// An empty or unset direction also reads as right.
        /// </summary>
        public bool IsLeft { get => Direction == "Left";}
        public string Width
        {
            get => Settings.Default.vol_width;
            set
            {
                _width = value;
                Settings.Default.vol_width = value;
                Settings.Default.Save();
                OnPropertyChanged(nameof(Width));
            }
        }
        #endregion
        
        public void Generate()
        {
            // Parsing follows the current culture; a width such as 1000.5 fails the integer parse,
            // so only the message is written and nothing is drawn.
            bool success_w = Int32.TryParse(Width, out int width);
            bool success_h = Int32.TryParse(Height, out int height);
            bool success_l = Double.TryParse(Level, out double level);
            if (success_h && success_w && success_l)
            {
                CPMV_Model.GenerateMVolume(width,height,level,IsLeft,Selected_Mode == "Block");
            }
            else
            {
                User_Handler.WriteLine("Input Not Valid. Program Exited");
            }

        }

    }
}
