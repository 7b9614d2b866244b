using Newtonsoft.Json;
using Renraro.Model;

namespace Renraro.Jobs
{
    /// <summary>
    /// A job for the application server: its name and its parameters as JSON
    /// </summary>
    public class Job
    {
        public string Name { get; set; }

        public string Parameters { get; set; }
    }

    public static class JobFactory
    {
        /// <summary>
        /// A job that mails the organization user the template's mail with the user's activation link
        /// </summary>
        public static Job CreateSendOrganizationUserEmailJob(string userId, MailTemplateKind mailTemplateKind, OrganizationUser organizationUser) => new Job
        {
            Name = "SendOrganizationUserEmail",
            Parameters = JsonConvert.SerializeObject(new
            {
                RequestedBy = userId,
                MailTemplateKind = mailTemplateKind.ToString(),
                OrganizationUserId = organizationUser.Id,
                organizationUser.Email,
                organizationUser.ActivationGuid,
            }),
        };
    }
}
