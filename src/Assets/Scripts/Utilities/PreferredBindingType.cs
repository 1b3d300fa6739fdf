// How an action is bound for a device class in the control mapper (None: not shown there).
public enum PreferredBindingType
{
    None,
    Button,
    Axis1D,
    Axis2D
}
