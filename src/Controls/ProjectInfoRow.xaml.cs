/*
 * Defines a content view whose ProjectUser bindable property lets a page bind a project user
 * entity into the row's markup.
 */
using F4P4SignalIRLib;
using F4P4SignalIRLib.Entities;

namespace ProjectStoryBinMaker.Controls;

public partial class ProjectInfoRow : ContentView
{
    public ProjectInfoRow()
    {
        InitializeComponent();
    }

    public ProjectUserEntity ProjectUser
    {
        get => (ProjectUserEntity)GetValue(ProjectUserProperty);
        set => SetValue(ProjectUserProperty, value);
    }

    /// <summary>
    /// Starts at the type's default value, so ProjectUser stays unset until a binding or setter
    /// supplies one.
    /// </summary>
    public static readonly BindableProperty ProjectUserProperty =
        BindableProperty.Create(
            nameof(ProjectUser),
            typeof(ProjectUserEntity),
            typeof(ProjectInfoRow),
            default(ProjectUserEntity));
}
