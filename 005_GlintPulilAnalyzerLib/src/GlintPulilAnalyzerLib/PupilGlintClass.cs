using System;
using Emgu.CV;
using Emgu.CV.Util;
using Emgu.CV.Cvb;
using Emgu.CV.Structure;
using System.Drawing.Imaging;
using CameraAcquisitionLibV2;
using StrutturaDatiEyeTracker;

namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Classe che memorizza le informazioni della pupilla e dei glint
    /// </summary>
    public class PupilGlintClass
    {
        /// <summary>
        /// Tipo di tracking che fa (bright / dark)
        /// </summary>
        public TechnologyType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// Tipo di occhio che la identifica
        /// </summary>
        public EyeType EyeSide
        {
            get { return _eyeSide; }
            set { _eyeSide = value; }
        }

        /// <summary>
        /// Informazioni Pupilla acquisite dall'immagine
        /// </summary>
        public MyCvBlob PupilBlob { get; set; }
        /// <summary>
        /// Informazioni Glint1 acquisite dall'immagine
        /// </summary>
        public MyCvBlob GlintBlob1 { get; set; }
        /// <summary>
        /// Informazioni Glint2 acquisite dall'immagine
        /// </summary>
        public MyCvBlob GlintBlob2 { get; set; }
        /// <summary>
        /// Diametro pupilla
        /// </summary>
        public int PupilDiameter { get; set; }
        /// <summary>
        /// Contorno Pupilla
        /// </summary>
        public VectorOfPointF PupilContour { get; set; }
        /// <summary>
        /// Indica se l'occhio è in contrazione
        /// </summary>
        public bool IsMoving 
        {
            get { return _isMoving; }
            set { _isMoving = value; }
        }

        /// <summary>
        /// Variabile che indica quanto il blob della pupilla riconosciuto è conforme
        /// alla forma richiesta.
        /// </summary>
        public double Goodness
        {
            get { return _goodness; }
            // Any negative value is folded to -1, so -1 is the only "not computed" marker and 0 is
            // a valid score.
            set { _goodness = value >= 0 ? value : -1; }
        }

        /// <summary>
        /// Tipo di video (bright / dark)
        /// </summary>
        private TechnologyType _type = TechnologyType.DARK;
        /// <summary>
        /// Tipologia di occhio
        /// </summary>
        private EyeType _eyeSide = EyeType.None;
        /// <summary>
        /// Indica se il frame è il contorazione o no
        /// </summary>
        private bool _isMoving = false; 
        /// <summary>
        /// variabile locale dell'oggetto Goodness di PupilFind
        /// </summary>
        private double _goodness = -1;
    }
}
