/*
 * Per-eye detection result: the pupil blob, two glint blobs, the pupil diameter and contour, and
 * which eye and technology it belongs to. It also carries a moving flag and a goodness score.
 */
using System;

namespace GlintPulilAnalyzerLib
{
    public class PupilGlintClass
    {
        private TechnologyType _type;
        /// <summary>
        /// Starts as EyeType.None until a side is assigned.
        /// </summary>
        private EyeType _eyeSide = EyeType.None;
        private bool _isMoving = false;

        public TechnologyType Type
        {
            get
            {
                return _type;
            }
            set
            {
                _type = value;
            }
        }

        public EyeType EyeSide
        {

            get
            {
                return _eyeSide;
            }

            set
            {
                _eyeSide = value;
            }
        }


        public MyCvBlob PupilBlob
        {
            get;
            set;
        }

        public MyCvBlob GlintBlob1
        {
            get;
            set;
        }

        public MyCvBlob GlintBlob2
        {
            get;
            set;
        }

        public int PupilDiameter
        {
            get;
            set;
        }

        public Emgu.CV.Util.VectorOfPointF PupilContour
        {
            get;
            set;
        }

        public bool IsMoving
        {
            get
            {
                return _isMoving;
            }

            set
            {
                _isMoving = value;
            }
        }

        /// <summary>
        /// The default is -1, and the setter stores any negative value as -1, so -1 is the only
        /// negative Goodness ever held.
        /// </summary>
        private double _goodness = -1;

        public double Goodness
        {
            get
            {
                return _goodness;
            }

            set
            {
                _goodness = value >= 0 ? value : -1;
            }
        }
    }
}
