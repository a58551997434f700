/*
 * Preset AI tasks; Custom is last, with value 4.
 */
namespace Matrix.Shared.Enums
{
    public enum AITaskPresets
    {
        CorrectText,
        AnswerQuestion,
        TranslateTo,
        CorrectCAA,
        Custom,
    }
}
