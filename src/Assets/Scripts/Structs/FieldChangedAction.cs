public delegate void FieldChangedAction();
