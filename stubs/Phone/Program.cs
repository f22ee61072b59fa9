// The phone stand-in's start (see README): `LK_APP_PATH=http://127.0.0.1:5080 dotnet run --project stubs/Phone`.
using System;
using lk.Phone;

var phone = new PhoneHost();
Console.WriteLine(phone.Start());
for (string line; (line = Console.ReadLine()) != null && line.Trim() != "quit";)
    if (line.Trim() != "")
        Console.WriteLine(phone.Do(line));
