/*
 * Identifier type strings the TPP messages compare against LocalPatientInstanceId.Type.
 */
using Ixtarex.Toolbar.Client;

namespace Ixtarex.Toolbar.Client.Integration.Tpp
{
    internal static class LocalPatientInstanceIdTypes
    {
        internal const string PseudoNumber = "PseudoNumber";
        internal const string NhsNumber = "NhsNumber";
    }
}
