// Namespaces that files of the installer import, for types that the built code does not name (so
// none is written for them): PoweredBy.BA.Core.Validators (MainWindowViewModelBase),
// PoweredBy.BA.Interfaces (FeaturesViewModelBase, FinishViewModel, InstallViewModel),
// PoweredBy.BA.ViewModels (InstallerStepHelper). PoweredBy.BA.Shared.Models holds Variables.
namespace PoweredBy.BA.Core.Validators { }
namespace PoweredBy.BA.Interfaces { }
namespace PoweredBy.BA.ViewModels { }
