// Lets the tests reach the profile switcher's internal web API client.
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("Tests")]
