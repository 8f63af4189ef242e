[assembly:System.Reflection.AssemblyVersionAttribute("3.19.4.0")]
