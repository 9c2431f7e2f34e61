using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Nortetro.FinanceExplorer
{
    class GridValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, System.Globalization.CultureInfo cultureInfo)
        {
            ValidationResult result;

            var bg = value as BindingGroup; 
             
            DataRowView rowView = (DataRowView)bg.Items[0];
            DataRow dataRow = rowView.Row;

            var grid = WpfHelper.GetParent<DataGrid>(bg.Owner);
            
            bool isNew = rowView.IsNew;

            int columnID; string error;

            if (Globals.db.IsValidRow(dataRow, rowView.IsNew, out columnID, out error))
            {
                if (rowView.IsNew)
                    Globals.db.Denullify(dataRow);  // a new row must be 'denullified' for defaults to be returned from a complex view
                else
                    Globals.db.Nullify(dataRow);    // an existing row needs to be 'nullified' for updates
   
                // Update the content of the grid to reflect the changes made to update the view (e.g. defaults)
                Globals.frmController.Grid.Update(dataRow);

                result = ValidationResult.ValidResult;
            }
            else
            {
                result = new ValidationResult(false, error);
            }   

            // This cannot be done directly because this method is called BEFORE actual row updates 
            // take place. It can be done Asynchronously because a BindingGroupValidationRule cannot 
            // 'fail' and block the UI, e.g. the user cannot click the 'New Transaction' button because
            // the current row doesn't validate:
            var dispatch = grid.Dispatcher; // dispatch to grid's thread
            dispatch.BeginInvoke((Action)(() => Globals.frmController.Grid.OnAfterValidate(result, rowView, columnID, isNew)),
                System.Windows.Threading.DispatcherPriority.Background);

            return result;
        }
     }
}
