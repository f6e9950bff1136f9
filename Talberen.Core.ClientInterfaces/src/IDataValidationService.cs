/*
 * Checks whether a list of row-source fields can be validated and writes the validation errors for
 * those fields.
 */
using System.Collections.Generic;
using Talberen.Core.ClientData.Transaction;

namespace Talberen.Core.ClientInterfaces
{
    public interface IDataValidationService
    {
        bool CanValidateData(List<RowSourceField> Fields);

        void WriteValidateDataErrors(List<RowSourceField> Fields);
    }
}
