/*
 * Groups one eye's tracked features: two glints and a pupil, each created at construction so they
 * are non-null until a setter replaces them, plus presence and motion flags.
 */
namespace StrutturaDatiEyeTracker
{
    public class Eye
    {
        // Variabili
        private Glint glint0 = new Glint();
        private Glint glint1 = new Glint();
        private Pupil pupilla = new Pupil();
        /// <summary>
        /// Defaults to present; isMoving starts false.
        /// </summary>
        private bool presenza = true;
        private bool isMoving;

        // Getters and Setters
        public Glint Glint0 { get => glint0; set => glint0 = value; }

        public Glint Glint1 { get => glint1; set => glint1 = value; }

        public Pupil Pupil { get => pupilla; set => pupilla = value; }

        public bool IsPresent { get => presenza; set => presenza = value; }

        public bool IsMoving { get => isMoving; set => isMoving = value; }
    }
}
