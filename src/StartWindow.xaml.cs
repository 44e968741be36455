/*
 * WPF window whose constructor only loads its XAML-defined layout.
 */
using MongoDB.Driver;
using SnippetStore.SnipDatabase;
using System.Windows;

namespace SnippetStore;

public partial class StartWindow : Window
{
    public StartWindow()
    {
        InitializeComponent();
    }
}
