/// <summary>
/// Declares programming an image by IP address, or by port, baud and target, plus erasing by port
/// and baud.
/// </summary>
public interface ISolnevoProg
{
    void Program(SolnevoImage solnevoImg, string ip);
    void Program(SolnevoImage solnevoImg, string port, int baud, char target);
    void Erase(string port, int baud);
}
