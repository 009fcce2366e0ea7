using System;
using IngredConvert;

// Usage: example <amount> <Mult|Div> <factor>, for example: example "1 cup 2 tbsp" Mult 3
var calc = Enum.Parse<IngredientConverter.Calc>(args[1], true);
Console.WriteLine(new IngredientConverter().Convert(args[0], calc, double.Parse(args[2])));
