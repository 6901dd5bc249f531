using System;
using System.Collections.Generic;

namespace DbView
{
    class FieldSelectorPresenter
    {
        public enum CopyMode { block, list }

        private IFieldSelecterView view;
        private Model model;

        public void AttachView(IFieldSelecterView view)
        {
            this.view = view;
        }

        public void AttachModel(Model model)
        {
            this.model = model;
        }

        public string Prefix { get { return ""; } }

        public void UserOpenedFieldSelecter(string table) { throw new NotImplementedException(); }
        public void TableSelected(string table) { throw new NotImplementedException(); }
        public void KeyPress(char key) { throw new NotImplementedException(); }
        public void ShowAll() { throw new NotImplementedException(); }
        public void CopyFields(CopyMode mode) { throw new NotImplementedException(); }
        public void CopySelection(List<string> fields, CopyMode mode) { throw new NotImplementedException(); }
        public void SetPrefix(bool on) { throw new NotImplementedException(); }
        public void SetPrefixString(string prefix) { throw new NotImplementedException(); }
    }
}
