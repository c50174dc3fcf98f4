/*
 * Backs a profile edit form through UnityWeld bindings. Each bound setter writes its value into
 * the held ProfileData and raises PropertyChanged so the view refreshes. SetData should run first:
 * it stores the given profile, then pushes each field through the setters after forcing the
 * backing fields to values that cannot match, so each setter does its work. Country turns an index
 * in the CountryListSO list into a nation name, Birthdate normalises text to dd-MM-yyyy, and the
 * three gender flags present the single Gender string as mutually exclusive toggles. Cancel, Reset
 * and Save only raise events, and Save passes the held ProfileData.
 */
using System;
using Elrenex._App.Shared.Datas.ProfileAPI;
using System.ComponentModel;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;
using System.Globalization;
using UnityWeld.Binding;

#pragma warning disable 67

namespace RENLELOR.Features.MainMenu.Profiles
{
    [Binding]
    public class ProfileEditViewModel : MonoBehaviour, INotifyPropertyChanged
    {
        [Header("Data Config")]
        [SerializeField] private CountryListSO _countryListSoData;

        /// <summary>
        /// The object Save hands to listeners; bound setters write through to it, and SetData
        /// replaces it.
        /// </summary>
        private ProfileData _profile = new ProfileData();

        private string _nickName = string.Empty;
        private bool _isInValidNickName = false;

        private bool _isInValidDay = false;
        private bool _isInValidMonth = false;
        private bool _isInValidYear = false;

        private bool _isInValidCountry = false;

        const string GenderMale = "MALE";
        const string GenderFemale = "FEMALE";
        const string GenderOther = "OTHER";

        private string _gender = string.Empty;
        /// <summary>
        /// While one of these is true, the matching IsGender getter returns false; each is set only
        /// around a single PropertyChanged raise.
        /// </summary>
        private bool _suppressMale = false;
        private bool _suppressFemale = false;
        private bool _suppressOther = false;

        /// <summary>
        /// -1 means no country chosen; any other value indexes _countryListSoData.countries.
        /// </summary>
        private int _country = -1;
        private string _birthdate = string.Empty;
        private string _birthday = string.Empty;

        public event Action OnCancel;
        public event Action OnReset;
        public event Action<ProfileData> OnSave;

        #region Profile Page
        [Binding]
        public string NickName
        {
            get
            {
                return _nickName;
            }
            set
            {
                if (_nickName == value) return;
                _nickName = value;
                _profile.NickName = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// The IsInValid flags have no equality check, so every assignment raises PropertyChanged,
        /// even with the same value.
        /// </summary>
        [Binding]
        public bool IsInValidNickName
        {
            get => _isInValidNickName;
            set
            {
                _isInValidNickName = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsInValidDay
        {
            get => _isInValidDay;
            set
            {
                _isInValidDay = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsInValidMonth
        {
            get => _isInValidMonth;
            set
            {
                _isInValidMonth = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsInValidYear
        {
            get => _isInValidYear;
            set
            {
                _isInValidYear = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public bool IsInValidCountry
        {
            get => _isInValidCountry;
            set
            {
                _isInValidCountry = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public string Gender
        {
            get
            {
                return _gender;
            }
            set
            {

                // Upper-casing makes "male" and "MALE" the same stored value; null stays null and
                // clears the profile's Gender.
                var normalized = value?.ToUpper();
                if (_gender == normalized) return;
                _gender = normalized;
                _profile.Gender = normalized;
                OnPropertyChanged();

                // notify UI comparisons changed
                OnPropertyChanged(nameof(IsGenderMale));
                // The three toggle getters derive from _gender, so they are re-announced whenever
                // it changes.
                OnPropertyChanged(nameof(IsGenderFemale));
                OnPropertyChanged(nameof(IsGenderOther));
            }
        }


        [Binding]
        public bool IsGenderMale
        {
            get => !_suppressMale && string.Equals(_gender, GenderMale, StringComparison.OrdinalIgnoreCase);
            set
            {
                // when linked UI toggles ON, switch target to Male
                if (value)
                {
                    Gender = GenderMale;     // model -> UI updates to true
                }
                // when UI toggles OFF, only act if this toggle still matches the model
                else if (!_suppressMale && string.Equals(_gender, GenderMale, StringComparison.OrdinalIgnoreCase))
                {
                    // Example: Gender is "MALE" and the Male toggle is switched off. _gender is
                    // left alone, so the model still holds Male. While the flag is set, the getter
                    // returns false, which is what a listener reading it during this raise sees.
                    // Once the flag is cleared, it returns true again.
                    _suppressMale = true;
                    OnPropertyChanged();          // push reversion to UI immediately
                    _suppressMale = false;
                }
            }
        }

        [Binding]
        public bool IsGenderFemale
        {
            get => !_suppressFemale && string.Equals(_gender, GenderFemale, StringComparison.OrdinalIgnoreCase);
            set
            {
                if (value)
                {
                    // Selecting Female replaces any previous gender; the Gender setter
                    // re-announces all three toggles.
                    Gender = GenderFemale;
                }
                else if (!_suppressFemale && string.Equals(_gender, GenderFemale, StringComparison.OrdinalIgnoreCase))
                {
                    // Same revert sequence as the Male toggle, with the Female flag.
                    _suppressFemale = true;
                    OnPropertyChanged();
                    _suppressFemale = false;
                }
            }
        }

        [Binding]
        public bool IsGenderOther
        {
            get => !_suppressOther && string.Equals(_gender, GenderOther, StringComparison.OrdinalIgnoreCase);
            set
            {
                if (value)
                {
                    Gender = GenderOther;
                }
                else if (!_suppressOther && string.Equals(_gender, GenderOther, StringComparison.OrdinalIgnoreCase))
                {
                    // Same revert sequence as the Male toggle, with the Other flag.
                    _suppressOther = true;
                    OnPropertyChanged();
                    _suppressOther = false;
                }
            }
        }

        [Binding]
        public int Country
        {
            get
            {
                return _country;
            }
            set
            {
                // The lookup runs before the equality check, so -1 clears Nation even when the
                // index is unchanged. An index outside the list throws before _country changes.
                string nation = string.Empty;
                if (value == -1)
                {
                    _profile.Nation = string.Empty;
                }
                else
                {
                    nation = _countryListSoData.countries[value];
                }

                if (_country == value) return;
                _country = value;
                _profile.Nation = nation;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Not bound; the UI-facing text is Birthday, which this setter keeps in step.
        /// </summary>
        public string Birthdate
        {
            get
            {
                return _birthdate;
            }
            set
            {
                // Accepts dd-MM-yyyy or yyyy-MM-dd under the current culture. For example,
                // "2001-03-09" becomes "09-03-2001". Null or whitespace passes through unchanged.
                var result = value;
                if (!string.IsNullOrWhiteSpace(value))
                {
                    var dateFormats = new[] { "dd-MM-yyyy", "yyyy-MM-dd" };
                    var success = DateTime.TryParseExact(value, dateFormats, null, DateTimeStyles.None, out var result1);

                    if (success)
                    {
                        result = result1.ToString("dd-MM-yyyy");
                    }
                    else
                    {
                        // Unparseable text is dropped silently, and the previous birthdate stays
                        // in place.
                        return;
                    }
                }

                if (_birthdate == result) return;
                _birthdate = result;
                // Setting Birthday keeps the bound text in step and also writes _profile.Birthday.
                // The branches below then write the same value again and raise the change for
                // Birthdate.
                Birthday = _birthdate;

                if (string.IsNullOrWhiteSpace(_birthdate))
                {
                    _profile.Birthday = string.Empty;
                    OnPropertyChanged();
                }
                else
                {
                    _profile.Birthday = _birthdate;
                    OnPropertyChanged();
                }
            }
        }

        [Binding]
        public string Birthday
        {
            get
            {
                return _birthday;
            }
            set
            {
                // Text typed into the bound field reaches the profile as is, without the date
                // parsing that Birthdate applies.
                if (_birthday == value) return;
                _birthday = value;
                _profile.Birthday = value;
                OnPropertyChanged();
            }
        }

        [Binding]
        public void Cancel()
        {
            OnCancel?.Invoke();
        }

        [Binding]
        public void Reset()
        {
            OnReset?.Invoke();
        }

        [Binding]
        public void Save()
        {
            // Listeners receive the live _profile, including any edits made through the bindings
            // since SetData.
            OnSave?.Invoke(_profile);
        }

        public void SetData(ProfileData profileData)
        {
            _profile = profileData;

            // The null forces the NickName setter past its equality check. If profileData.NickName
            // is itself null, the setter returns early and nothing is announced.
            _nickName = null!;
            NickName = profileData.NickName;

            // Lower-case text never equals an upper-cased or null value, so the setter always runs.
            _gender = "unset";
            Gender = profileData.Gender;

            // int.MinValue matches no index and not -1, so the Country setter always runs.
            // FindIndex returns -1 for an unknown nation, which clears Nation.
            _country = int.MinValue;
            if (string.IsNullOrEmpty(profileData.Nation))
            {
                Country = -1;
            }
            else
            {
                Country = _countryListSoData.countries.FindIndex(c => c.Equals(profileData.Nation, StringComparison.OrdinalIgnoreCase));
            }

            // Forces the Birthdate setter to run. If the stored birthday cannot be parsed,
            // _birthdate stays null and Birthday keeps its previous text.
            _birthdate = null!;
            Birthdate = string.IsNullOrWhiteSpace(profileData.Birthday) ? string.Empty : profileData.Birthday;
        }
        #endregion

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling property's name, so setters can call this without
        /// arguments.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Returns true only when the value changed and a notification was raised.
        /// </summary>
        protected bool SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return false;
            field = value;
            OnPropertyChanged(propertyName);
            return true;
        }
    }
}
