/*
 * Describes one control as a record holding its controller, an integer mask and a name, each fixed
 * once by the constructor.
 */
namespace GameKnight.GameBoy {
    public sealed class Button : IControl {
        private IController ControllerProperty = null;
        private int MaskProperty = 0;
        private string NameProperty = "";

        /// <summary>
        /// Stores the arguments unchecked, so a null controller or name and any mask, including
        /// zero, are accepted.
        /// </summary>
        public Button(IController Controller, int Mask, string Name) {
            this.Controller = Controller;
            this.Mask = Mask;
            this.Name = Name;
        }

        /// <summary>
        /// Private setters keep all three values unchanged after construction.
        /// </summary>
        public IController Controller {
            get {
                return ControllerProperty;
            }
            private set {
                ControllerProperty = value;
            }
        }

        public int Mask {
            get {
                return MaskProperty;
            }
            private set {
                MaskProperty = value;
            }
        }

        public string Name {
            get {
                return NameProperty;
            }
            private set {
                NameProperty = value;
            }
        }
    }
}
