/*
 * Holds two version strings as internal constants and nothing else.
 */
using System.Runtime.CompilerServices;
using Costura;

class ProcessedByFody
{
    internal const string FodyVersion = "4.0.2.0";
    internal const string Costura = "3.3.3.0";
}
