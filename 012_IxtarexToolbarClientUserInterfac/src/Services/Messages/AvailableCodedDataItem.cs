/*
 * Read-only view over a server coded data item that passes through its code and its optional
 * value, units and additional text; a null item is rejected at construction.
 */
using Ardalis.GuardClauses;
using Ixtarex.Toolbar.Client.Services.Server;

namespace Ixtarex.Toolbar.Client.UserInterface.Services.Messages;

public class AvailableCodedDataItem
{
  private readonly CodedDataItem _codedDataItem;
  public string Code => _codedDataItem.Code;

  public decimal? Value => _codedDataItem.Value;

  public string? Units => _codedDataItem.Units;

  public string? AdditionalText => _codedDataItem.AdditionalText;

  public AvailableCodedDataItem(CodedDataItem codedDataItem)
  {
    _codedDataItem = Guard.Against.Null(codedDataItem, nameof(codedDataItem));
  }
}
