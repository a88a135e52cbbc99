// CymeDor's example: passes the parameter string to the CymeDor call it names and prints the answer.
// Usage: CymeDorExample LoginLDAP|LoginLDAPPlus|LoginOpenLDAP "login~password~server|serverBck|domain|container|..."
using System;

if (args.Length != 2)
{
    Console.Error.WriteLine("usage: CymeDorExample LoginLDAP|LoginLDAPPlus|LoginOpenLDAP \"login~password~server|serverBck|domain|container|group|profileGroup|profiles\"");
    return 2;
}
var cymeDor = new CymeDor.CymeDor();
switch (args[0])
{
    case "LoginLDAP": Console.WriteLine(cymeDor.LoginLDAP(args[1])); break;
    case "LoginLDAPPlus": Console.WriteLine(cymeDor.LoginLDAPPlus(args[1])); break;
    case "LoginOpenLDAP": Console.WriteLine(cymeDor.LoginOpenLDAP(args[1])); break;
    default: Console.Error.WriteLine($"unknown call {args[0]}"); return 2;
}
return 0;
