/*
 * Maps a local patient record into bindable display fields, all filled once in the constructor. No
 * property stays tied to the record afterwards, so later changes to the patient show only if the
 * setters are called again. Each setter skips equal values, so only real changes raise
 * PropertyChanged.
 */
using System.Runtime.CompilerServices;
using Ixtarex.Toolbar.Client.UserInterface.Infrastructure;

namespace Ixtarex.Toolbar.Client.UserInterface.ViewModels.Patient;

public class PatientPreviewUserControlViewModel : IViewModel
{
    private LocalPatientInstanceId? _localSystemPatientIdentifier;

    private ExternalPatientIdentifier? _nationalIdentifier;

    private string? _fullName;

    private DateTime? _dateOfBirth;

    private string? _gender;

    public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

    public LocalPatientInstanceId? LocalSystemPatientIdentifier
    {
        get => _localSystemPatientIdentifier;
        set
        {
            if (_localSystemPatientIdentifier == value) return;

            _localSystemPatientIdentifier = value;
            OnPropertyChanged();
        }
    }

    public ExternalPatientIdentifier? NationalIdentifier
    {
        get => _nationalIdentifier;
        set
        {
            if (_nationalIdentifier == value)
                return;

            _nationalIdentifier = value;
            OnPropertyChanged();
        }
    }

    public string? FullName
    {
        get => _fullName;

        set
        {
            if (_fullName == value)
                return;

            _fullName = value;
            OnPropertyChanged();
        }
    }

    public DateTime? DateOfBirth
    {
        get => _dateOfBirth;
        set
        {
            if (_dateOfBirth == value)
                return;

            _dateOfBirth = value;
            OnPropertyChanged();
        }
    }

    public string? Gender
    {
        get => _gender;
        set
        {
            if (value == _gender) return;

            _gender = value;
            OnPropertyChanged();
        }
    }

    public PatientPreviewUserControlViewModel(LocalPatientInstance patient)
    {
        // Picks the identifier of type NationalShortFormScottishCHI, or null if there is none;
        // SingleOrDefault throws if the patient has more than one identifier of that type.
        NationalIdentifier = patient.ExternalIdentifiers.SingleOrDefault(x => x.Type == ExternalPatientIdentifierType.NationalShortFormScottishCHI);
        LocalSystemPatientIdentifier = patient.Id;
        // A stored birth date becomes a DateTime at midnight of that day, and a missing date stays
        // null.
        DateOfBirth = patient.DateOfBirth.HasValue ? patient.DateOfBirth.Value.Value.ToDateTime(TimeOnly.MinValue) : null;
        // A missing gender stays null; a present one is shown in its string form.
        Gender = patient.Gender.HasNoValue ? null : $"{patient.Gender.Value}";
        FullName = patient.GetDisplayName();
    }

    protected virtual void OnPropertyChanged([CallerMemberName] string? propertyName = null)
    {
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
    }
}
