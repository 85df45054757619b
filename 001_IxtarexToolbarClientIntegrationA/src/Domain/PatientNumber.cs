/*
 * Wraps an int patient number; ToString gives only the number, e.g. 42 becomes "42".
 */
namespace Ixtarex.Toolbar.Client.Integration.Altatec.Domain;

public record PatientNumber(int Value)
{ 
    public override string ToString()
    {
        return Value.ToString();
    }
};
