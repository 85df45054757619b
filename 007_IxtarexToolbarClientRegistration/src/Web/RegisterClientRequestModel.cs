using System.ComponentModel.DataAnnotations;

namespace Ixtarex.Toolbar.Client.Registration.Web;

/// <summary>
/// Instances of this class represents the expected JSON payload that
/// must be sent to the server when a new client registration is initiated.
///
/// The structure of the JSON content is as follows:
///
/// - MachineName: The name of the machine as will be stored by the router
/// - Key1: The first half of the human readable key displayed on the service plane
/// - Key2: The second half of the human readable key displayed on the service plane
/// - OrganisationIdentifier: Value entered by a human during the key registration process
/// - LocalIdentifier: A hash of the public key
/// - PublicKey: The public key in Base64 format, with no header and no line breaks
/// </summary>
public class RegisterClientRequestModel
{
    /// <summary>
    /// Required is enforced only where data annotations are evaluated; SendAsync posts the model
    /// without validating it.
    /// </summary>
    [Required]
    public required string Key1 { get; set; }

    [Required]
    public required string Key2 { get; set; }

    [Required]
    public required string OrganisationIdentifier { get; set; }

    [Required]
    public required string MachineName { get; set; }

    /// <summary>
    /// Carries the JWK thumbprint of the key pair in dashed hex form, which the server can compare
    /// against the signing key id later.
    /// </summary>
    [Required]
    public required string LocalIdentifier { get; set; }

    /// <summary>
    /// Base64 of the PKCS#1 RSA public key produced by ToRegistrationPublicKey.
    /// </summary>
    [Required]
    public required string PublicKey { get; set; }

    /// <summary>
    /// An internal identifier used during the registration process to link classes together.
    /// 
    /// Typically this is stored next to <see cref="PublicKey"/> and used in conjunction with machine authentication.
    /// </summary>
    [Required]
    public required string ClientId { get; set; }
}
