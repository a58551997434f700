/*
 * Bundles a tracking setup: the illumination technique, a left and a right Eye created at
 * construction, and a distance, with enums naming techniques, eyes and glints.
 */
using System;

namespace StrutturaDatiEyeTracker
{
    public class Parameters
    {
        // Variabili
        private ParametersTechnologyType _type;
        private Eye occhio_sinistro = new Eye();
        private Eye occhio_destro = new Eye();
        private int distanza;

        // Getters and Setters
        public ParametersTechnologyType Type { get => _type; set => _type = value; }

        public Eye LeftEye { get => occhio_sinistro; set => occhio_sinistro = value; }

        public Eye RightEye { get => occhio_destro; set => occhio_destro = value; }

        public int Distance { get => distanza; set => distanza = value; }
    }


    // Enums
    public enum ParametersTechnologyType
    {
        DARK,
        BRIGHT,
        /// <summary>
        /// TwoCornealReflections equals DARK and CornealAndEyeLimbus equals BRIGHT, so a switch
        /// cannot list both names of one value.
        /// </summary>
        TwoCornealReflections = DARK,
        CornealAndEyeLimbus = BRIGHT
    }

    public enum EyeNameEnum
    {
        Left,
        Right
    }

    public enum GlintNameEnum
    {
        Glint0,
        Glint1
    }
}
