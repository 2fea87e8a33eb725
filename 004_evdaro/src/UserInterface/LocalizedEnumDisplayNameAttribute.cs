    namespace evdaro.UserInterface
{
}
