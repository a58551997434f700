/*
 * Per-frame result of the image analysis. It holds the detected pupil and glint sets, three image
 * buffers as byte arrays, the UI resolution, a reduction ratio, the frame number and a distance.
 * Dispose and the finalizer only drop the three buffer references through _makeAllNull, so the
 * arrays can be collected. Nothing unmanaged is released, and all other properties keep their
 * values.
 */
using System;
using System.Drawing;
using System.Runtime.CompilerServices;
using Emgu.CV;
using System.Timers;
using MathNet.Numerics.Statistics;
using CameraAcquisitionLib;
using System.Runtime;

namespace GlintPulilAnalyzerLib
{
    public class ImageFeaturesClass : IDisposable
    {
        private TechnologyType _type;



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

        public PupilGlintClass[] PupilGlints
        {
            get;
            set;
        }

        

        public byte[] ImageOriginal
        {
            get;
            set;
        }


        public byte[] ImageUICrosses
        {
            get;
            set;
        }



        public byte[] ImageFiltered
        {
            get;
            set;
        }



        public Size UIResolution
        {
            get;
            set;
        }

        public double ReducedImgRatio
        {
            get;
            set;
        }

        



        public ulong FrameNumber
        {
            get;
            set;
        }

        public float Distance
        {
            get;
            set;
        }


        #region iDisposable

        public void Dispose()
        {
            _makeAllNull();
        }

        /// <summary>
        /// Calling this again after Dispose changes nothing, since each buffer is already null.
        /// </summary>
        internal void _makeAllNull()
        {
            #region SetNulls

            if(ImageOriginal != null)
            {
                ImageOriginal = null;
            }

            if(ImageFiltered != null)
            {
                ImageFiltered = null;
            }

            if(ImageUICrosses != null)
            {
                ImageUICrosses = null;
            }

            #endregion
        }

        /// <summary>
        /// The finalizer repeats the same step, so the buffers are cleared whether or not Dispose
        /// was called.
        /// </summary>
        ~ImageFeaturesClass()
        {
            _makeAllNull();
        }

        #endregion
    }
}
