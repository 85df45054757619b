/*
 * Wraps a message topic string as a record compared by value.
 */
namespace Ixtarex.Toolbar.Client;
public record MessageTopic(string Value)
{
} 
