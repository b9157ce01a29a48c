// Settings of the local Node-RED that the library talks to: localhost:1880, with the admin login on.
const path = require("path");

module.exports = {
    uiHost: "127.0.0.1",
    uiPort: 1880,
    userDir: path.join(__dirname, "data"),
    flowFile: "flows.json",
    adminAuth: {
        type: "credentials",
        users: [{
            username: "admin",
            // bcrypt hash of "nodered-admin"
            password: "$2b$08$w.6mrZJzu//EjOO3ZyDq3ubouCroXhIx2kcw5oY/lx2L6ziBoRayG",
            permissions: "*"
        }]
    }
};
