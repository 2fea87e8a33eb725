namespace evdaro.UserInterface
{
}
