/*
 * Holds two public static SingleArray9 fields, each shared by all code using matrix.
 */
using FTN95;

public sealed class matrix
{
    static public SingleArray9 e;
    static public SingleArray9 f;

}
