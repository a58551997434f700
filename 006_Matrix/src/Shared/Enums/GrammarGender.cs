/*
 * Three grammatical genders; MaleGender is the default value 0.
 */
namespace Matrix.Shared.Enums
{ 
    public enum GrammarGender 
    { 
        MaleGender, 
        FemaleGender, 
        NeuterGender
    }
}
