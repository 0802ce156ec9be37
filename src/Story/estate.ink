// The estate's story: one knot for each building's thread. A line starting with $ and a
// character id is spoken by that character (see CharacterConfig). Tags (# ...) show nothing.
VAR current_epoch = ""

=== mill ===
$ml Добро пожаловать на мельницу, наследник.
{current_epoch == "Средневековье":$ml Жернова крутит вода, как и сто лет назад.|$ml Теперь жернова крутит машина.}
* Как идут дела?
    $ml Муки хватит на всю зиму.
- $h Пора возвращаться в усадьбу.
-> END

=== chapel ===
$pr Тише, наследник. Здесь молятся.
Колокол звонит над полями.
# звук: колокол
-> END
