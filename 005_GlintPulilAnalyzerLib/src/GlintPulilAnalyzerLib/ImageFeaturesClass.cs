using System;
using System.Drawing;


namespace GlintPulilAnalyzerLib
{
    /// <summary>
    /// Classe di memorizzazione delle informazioni utili di immagine
    /// (immagine, pupilla, errori, posizioni della testa...)
    /// </summary>
    public class ImageFeaturesClass : IDisposable
    {
        /// <summary>
        /// Tipo di tracking (bright / dark)
        /// </summary>
        public TechnologyType Type
        {
            get { return _type; }
            set { _type = value; }
        }

        #region Pupil Glint
        /// <summary>
        /// Pupille e glint dell'immagine
        /// </summary>
        public PupilGlintClass[] PupilGlints { get; set; } 
        #endregion

        #region Properties Image
        /// <summary>
        /// Image orginal
        /// </summary>
        public Image ImageOriginal { get; set; }
        /// <summary>
        /// Image filtrata
        /// </summary>
        public Image ImmageFiltrered { get; set; } 
        #endregion

        #region Properties Informazioni
        /// <summary>
        /// Frame numero
        /// </summary>
        public UInt64 FrameNumber { get; set; }
        /// <summary>
        /// Timestamp in millisecondi
        /// </summary>
        public Double Timestamp { get; set; }
        /// <summary>
        /// Timestamp in millisecondi totali
        /// </summary>
        public Double TotalMilliseconds { get; set; }
        /// <summary>
        /// Contanier esterno
        /// </summary>
        public object ExternalData { get; set; }
        /// <summary>
        /// Rettangolo ROI uitilizzato per la ricerca dell'immagine
        /// </summary>
        public Rectangle RectangleROI { get; set; }
        /// <summary>
        /// Distanza testa schermo
        /// </summary>
        public float Distance { get; set; } 
        #endregion

        #region Override function
        /// <summary>
        /// Dispose della classe
        /// </summary>
        public void Dispose()
        {
            // Only the two images are released; the blob arrays and external data stay referenced
            // and are left to their owners.
            _makeAllNull();
        }
        /// <summary>
        /// Dispose delle classi interne
        /// </summary>
        internal void _makeAllNull()
        {
            // Both the explicit Dispose and the finalizer come here, so a second call disposes the
            // same images again; the properties are not set to null afterwards.
            if (ImageOriginal != null)
                ImageOriginal.Dispose();
            if (ImmageFiltrered != null)
                ImmageFiltrered.Dispose();
        }

        /// <summary>
        /// Finalizer della classe
        /// </summary>
        ~ImageFeaturesClass()
        {
            // The finalizer repeats the release because Dispose never suppresses finalization.
            _makeAllNull();
        } 
        #endregion

        /// <summary>
        /// Tipo di tracking (bright / dark)
        /// </summary>
        private TechnologyType _type = TechnologyType.DARK;
    }
}
