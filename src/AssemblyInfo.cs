using System.Reflection;
using System.Runtime.InteropServices;
[assembly: System.Reflection.AssemblyCompanyAttribute("Northwind Solutions")]
[assembly: System.Reflection.AssemblyCopyrightAttribute("Copyright© 2019 Northwind Solutions")]
[assembly: System.Reflection.AssemblyDescriptionAttribute("DLL for Ageing Class Library")]
[assembly: System.Reflection.AssemblyFileVersionAttribute("1.1.1.4")]
[assembly: System.Reflection.AssemblyInformationalVersionAttribute("1.1.1.4")]
[assembly: System.Reflection.AssemblyProductAttribute("Package Management - AgeingClassLibrary")]
[assembly: System.Reflection.AssemblyTitleAttribute("AgeingClassLibrary")]
[assembly: System.Reflection.AssemblyVersionAttribute("1.1.1.4")]
[assembly: ComVisible(false)]
