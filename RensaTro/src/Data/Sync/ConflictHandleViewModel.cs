/*
 * Bindable state for a conflict-handling view: three Visibility properties, all starting
 * Collapsed, switch which parts of the view appear, while the remaining properties carry the
 * conflicting MapModel list, the handling type and the result.
 */
using ELLEDEX.Business.Model.Map;
using System.Collections.Generic;
using System.ComponentModel;
using ELLEDEX.Constant.Enums;
using System.Windows;

namespace RensaTro.Data.Sync {
    public class ConflictHandleViewModel : INotifyPropertyChanged {
        /// <summary>
        /// Each Visibility setter raises PropertyChanged only when the value actually changes, so
        /// assigning the same value again does not refresh bindings.
        /// </summary>
        public System.Windows.Visibility ShowWaitingCancel {
            get => _showWaitingCancel;
            set {
                if (_showWaitingCancel != value) {
                    _showWaitingCancel = value;
                    OnPropertyChanged("ShowWaitingCancel");
                }
            }
        }
        private Visibility _showWaitingCancel = Visibility.Collapsed;

        public System.Windows.Visibility ShowChoiceGrid {
            get => _showChoiceGrid;
            set {
                if (_showChoiceGrid != value) {
                    _showChoiceGrid = value;
                    OnPropertyChanged("ShowChoiceGrid");
                }
            }
        }
        public System.Windows.Visibility ShowConflictList {
            get => _showConflictList;
            set {
                if (_showConflictList != value) {
                    _showConflictList = value;
                    OnPropertyChanged("ShowConflictList");
                }
            }
        }

        private Visibility _showConflictList = Visibility.Collapsed;
        private Visibility _showChoiceGrid = Visibility.Collapsed;

        /// <summary>
        /// These are plain auto-properties that raise no notification; a binding sees a new list,
        /// type or result only if OnPropertyChanged is called with its name.
        /// </summary>
        public List<MapModel> ConflictFileModels { get; set; } = new List<MapModel>();
        public FileSyncConflictHandleType ConflictHandleType { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        public ConflictHandleResult HandleResult { get; set; }

        public void OnPropertyChanged(string propertyName) {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
