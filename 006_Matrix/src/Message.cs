using Xamarin.Forms;

namespace Matrix
{
    /// <summary>
    /// Classe que representa uma mensagem de aviso e opções ao usuário.
    /// Para utiliza-la basta abri-la veja o exemplo abaixo.
    /// <code>
    ///Message msg = new Message();
    ///msg.Title = "Atenção";
    ///msg.Buttons = new string[]{"Ok"};
    ///msg.MessageText = "Escreva sua mensagem aqui...";
    /// </code> 
    /// </summary>
    public class Message
    {
        /// <summary>
        /// Título da mensagem.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Caminho da imagem que irá aparecer no header da mensagem
        /// </summary>
        public string HeaderImage { get; set; }

        /// <summary>
        /// Mensagem de texto principal
        /// </summary>
        public string MessageText { get; set; }

        /// <summary>
        /// Style do título da mensagem.
        /// </summary>
        public Style TitleTextStyle { get; set; }

        /// <summary>
        /// Style do mensagem principal.
        /// </summary>
        public Style MessageTextStyle { get; set; }

        /// <summary>
        /// Style dos botões de repostas ao usuário.
        /// </summary>
        public Style ButtonsStyle { get; set; }

        /// <summary>
        /// Botões do contexto da mensagem.
        /// </summary>
        public string[] Buttons { get; set; }

        /// <summary>
        /// Tipos de mensage, (Warning, Question, ...) cada uma com sua classificação dentro do contexto. 
        /// </summary>
        public enum MessageType
        {
            /// <summary>
            /// Mensagem de aviso ao usuário.
            /// </summary>
            Warning,
            /// <summary>
            /// Mensagem que pede uma escolha ao usuário entre os botões definidos em Buttons.
            /// </summary>
            Question
        }
    }
}
