/*
 * Declares three options, Mean, Mode1 and Mode2, whose implicit values are 0, 1 and 2.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using CameraAcquisitionLib;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MathNet.Numerics;
using MathNet.Numerics.LinearAlgebra;

namespace GlintPulilAnalyzerLib
{
    public enum  CalibrarionMeanCalculation
    {
        Mean,
        Mode1,
        Mode2
    }
}
