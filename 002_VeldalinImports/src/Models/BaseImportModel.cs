/*
 * Base type for imported row models that collects per-row messages and reports validity and joined
 * message text from them. IsValid and the string properties are recomputed from ErrorMessages on
 * every read, so they reflect later additions without notification. GetHeaderNames reads
 * HeaderNameAttribute from a model type's properties to produce ordered header names.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using Veldalin.Imports.Models.ErrorMessages;
using Veldalin.Imports.Attributes;

namespace Veldalin.Imports.Models
{
    public abstract class BaseImportModel : INotifyPropertyChanged
    {
        public IList<ErrorMessage> ErrorMessages { get; set; } = new List<ErrorMessage>();

        /// <summary>
        /// Any entry makes the row invalid, warnings included, since no ErrorType filter is applied
        /// here.
        /// </summary>
        public bool IsValid => !ErrorMessages.Any();

        public bool IsSuccessfulResponse { get; set; } = false;

        public string ErrorString => string.Join(" || ", ErrorMessages.Where(em => em.ErrorType == ErrorType.Error).Select(em => em.Column + ": " + em.Message));

        public string WarningString => string.Join(" || ", ErrorMessages.Where(em => em.ErrorType == ErrorType.Warning).Select(em => em.Column + ": " + em.Message));

        /// <summary>
        /// Selects entries by runtime type rather than by ErrorType, so this filter is independent
        /// of ErrorString and WarningString.
        /// </summary>
        public string UploadErrorsString => string.Join(" || ", ErrorMessages.OfType<UploadErrorMessage>().Select(em => em.Column + ": " + em.Message));

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int Row { get; set; }

        public static string[] GetHeaderNames<T>()
        {
            var attributes = new List<HeaderNameAttribute>();
            var props = typeof(T).GetProperties();
            foreach (var prop in props)
            {
                var attr = prop.GetCustomAttribute<HeaderNameAttribute>();
                if (attr != null)
                {
                    attributes.Add(attr);
                }
            }

            // Properties without the attribute are skipped; for example, ColumnIndex 2 "Name" and
            // 0 "Id" yield ["Id", "Name"].
            return attributes.OrderBy(x => x.ColumnIndex).Select(x => x.Name).ToArray();
        }
    }
}
